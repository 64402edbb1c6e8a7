/*
 * Exercises the CheckMacros action only through the host interfaces, feeding it job documents
 * built in memory whose actions list holds extern elements, each naming a class and a set of
 * options. Pre-publishing is expected to append a separator line and a job-name line to the log
 * named by the matching extern, creating missing folders, then post-publishing to succeed. The
 * options interface is checked before and after a job is run. Tests that write files use a fresh
 * temp folder named by a GUID and remove it in finally.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using pellenix.publisher.plugins;
using pellenix.publisher.system;
using Xunit;

namespace tests
{
    public class CheckMacrosTests
    {
        // The namespace held by CheckMacros.m_pc.
        static readonly XNamespace m_pc = "http://www.pellenix.com/namespaces/pubcore";
        /// <summary>
        /// Expected first line of every log entry, before the job-name line.
        /// </summary>
        const string Separator = "************************************************************************";

        /// <summary>
        /// Each option carries an empty key attribute; its value is the element's text, not an
        /// attribute.
        /// </summary>
        static XElement Extern(string className, params (string name, string value)[] options)
        {
            return(new XElement(m_pc + "extern",
                new XElement(m_pc + "assembly", new XAttribute("class", className)),
                new XElement(m_pc + "options", options.Select(o =>
                    new XElement(m_pc + "option", new XAttribute("key", ""), new XAttribute("name", o.name), o.value)))));
        }

        static PublishingJob Job(params XElement[] externs)
        {
            return(new PublishingJob { XML = new XDocument(new XElement(m_pc + "job", new XElement(m_pc + "actions", externs))) });
        }

        static string TempFolder()
        {
            return(Path.Combine(Path.GetTempPath(), "checkmacros-" + Guid.NewGuid().ToString("N")));
        }

        [Fact]
        public void PrePublishAppendsSeparatorAndJobNameThenPostPublishSucceeds()
        {
            var folder = TempFolder();
            var logPath = Path.Combine(folder, "logs", "prescript.log");
            var bareName = Path.GetFileName(folder) + ".log";
            // The first extern has no assembly, the second names another class, and only the third
            // matches the action, so logPath must end up holding just the Nightly entries.
            var job = Job(
                new XElement(m_pc + "extern", new XElement(m_pc + "options")),
                Extern("other.Action", ("jobname", "Other"), ("logfilepath", Path.Combine(folder, "other.log"))),
                Extern("pellenix.publisher.plugins.CheckMacros", ("jobname", "Nightly"), ("logfilepath", logPath)));
            IPublishingAction action = new CheckMacros();
            try
            {
                Assert.True(action.ExecutePrePublishing(job));
                Assert.True(action.ExecutePrePublishing(job));
                // Two runs give two separator and name pairs, so each run appends rather than
                // overwrites.
                Assert.Equal(new[] { Separator, ";%JOB_NAME%=Nightly", Separator, ";%JOB_NAME%=Nightly" }, File.ReadAllLines(logPath));
                var result = new PublishingResult();
                Assert.True(action.ExecutePostPublishing(job, ref result));

                // A bare file name is made in the current folder.
                Assert.True(action.ExecutePrePublishing(Job(
                    Extern("pellenix.publisher.plugins.CheckMacros", ("jobname", "Nightly"), ("logfilepath", bareName)))));
                // The relative name resolves against the process's current folder, which is also
                // where the finally block deletes it.
                Assert.Equal(new[] { Separator, ";%JOB_NAME%=Nightly" }, File.ReadAllLines(bareName));
            }
            finally
            {
                File.Delete(bareName);
                if (Directory.Exists(folder)) Directory.Delete(folder, true);
            }
        }

        [Fact]
        public void PrePublishReturnsFalseWhenTheLogPathIsAFolder()
        {
            var folder = TempFolder();
            Directory.CreateDirectory(folder);
            IPublishingAction action = new CheckMacros();
            try
            {
                // An existing folder at the log path makes the write fail, and the action is
                // expected to report false rather than throw.
                Assert.False(action.ExecutePrePublishing(Job(
                    Extern("pellenix.publisher.plugins.CheckMacros", ("jobname", "Nightly"), ("logfilepath", folder)))));
            }
            finally
            {
                Directory.Delete(folder, true);
            }
        }

        [Fact]
        public void OptionsDescribeTheActionThenFollowTheJob()
        {
            var action = new CheckMacros();
            IActionOptions options = action;
            var l_options = options.OptionsXML.Elements(m_pc + "option").ToList();
            Assert.Equal(new[] { "jobname", "logfilepath" }, l_options.Select(x => x.Attribute("name").Value));
            Assert.Equal(new[] { "True", "False" }, l_options.Select(x => x.Attribute("required").Value));
            // Every option element is expected to carry exactly eight attributes.
            Assert.All(l_options, x => Assert.Equal(8, x.Attributes().Count()));
            Assert.StartsWith("Syntax: jobname [logfilepath]", options.OptionsHelp);

            var job = Job(Extern("pellenix.publisher.plugins.CheckMacros", ("jobname", "Nightly")));
            ((IPublishingAction)action).ExecutePrePublishing(job);
            // Same checks reference identity: after a run, OptionsXML is the job's own options
            // element, not a copy.
            Assert.Same(job.XML.Descendants(m_pc + "options").Single(), options.OptionsXML);
        }
    }
}
