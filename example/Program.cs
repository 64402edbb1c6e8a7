using System;
using System.Xml.Linq;
using pellenix.publisher.plugins;
using pellenix.publisher.system;

namespace example
{
    /// <summary>
    /// Plays the publishing host's part for one job: loads the job file and runs the
    /// CheckMacros action on it as the host does.
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length != 1)
            {
                Console.WriteLine("Usage: example <job.xml>");
                return(1);
            }
            var job = new PublishingJob { XML = XDocument.Load(args[0]) };
            var action = new CheckMacros();
            IPublishingAction publishing = action;
            IActionOptions options = action;

            if (publishing.IsVisible) Console.WriteLine(publishing.Description);
            Console.WriteLine(options.OptionsHelp);
            Console.WriteLine(options.OptionsXML);

            Console.WriteLine(publishing.ExecutePrePublishing(job));
            var result = new PublishingResult();
            Console.WriteLine(publishing.ExecutePostPublishing(job, ref result));
            return(0);
        }
    }
}
