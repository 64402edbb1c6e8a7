// Stand-in for the publishing host's types, which cannot be had: only the members that
// CheckMacros implements or calls, so the plug-in builds and runs outside the host.
using System.Xml.Linq;

namespace pellenix.publisher.system
{
    public interface IPublishingAction
    {
        bool IsVisible { get; }
        string Description { get; }
        bool ExecutePrePublishing(PublishingJob job);
        bool ExecutePostPublishing(PublishingJob job, ref PublishingResult result);
    }

    public interface IActionOptions
    {
        string OptionsHelp { get; }
        XElement OptionsXML { get; }
    }

    /// <summary>
    /// The job document that the host hands to each action.
    /// </summary>
    public class PublishingJob
    {
        public XDocument XML { get; set; }
    }

    public class PublishingResult
    {
    }
}
