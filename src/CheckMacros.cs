using System;
using System.Collections.Generic;
using System.Linq;
using pellenix.publisher.system;
using System.Xml.Linq;
using System.IO;

namespace pellenix.publisher.plugins
{
    /// <summary>
    /// Pre-publish action that appends a separator line and a job-name marker to a log file; it
    /// implements both the action and its options description for the host.
    /// </summary>
    public class CheckMacros : IPublishingAction, IActionOptions
    {
        #region IPublishingAction.

        bool pellenix.publisher.system.IPublishingAction.IsVisible
        {
            get
            {
                return(true);
            }
        }

        string pellenix.publisher.system.IPublishingAction.Description
        {
            get
            {
                return("Add sentinel job name to log file");
            }
        }

        //Called when a job's pre-publish actions should be computed.
        bool pellenix.publisher.system.IPublishingAction.ExecutePrePublishing(PublishingJob job)
        {
            // Stays true unless an exception is thrown, so a missing actions element or missing
            // options still count as success.
            bool b_success = true;

            //The ParseOptions() will set m_options and m_parameters and m_commandline based on the <options/> element
            //in the document.
            //We need to get the root element first
            ParseOptions(job.XML.Root.Safe(x => x.Element(m_pc + "actions")));
            // The options parameters are:
            // 1 logfilepath (if not provided "C:\temp\PreScriptTestvb.log")

            StreamWriter stream = null;
            // Any IO failure, such as a bad path or denied access, is caught and reported as false
            // rather than thrown to the host.
            try
            {
                //Get your log file path
                var filepath = "C:\\temp\\PreScriptTestvb.log";
                // Index 1 is the second parameter collected by ParseOptions; with empty option
                // keys that is the second non-blank option value, the log path.
                if (m_parameters != null && m_parameters.Count > 1 && !string.IsNullOrEmpty(m_parameters[1]))
                {
                    filepath = m_parameters[1];
                }
                //If it doesn't exist, create and open the file
                if (!File.Exists(filepath))
                {
                    // Creates any missing folders first, since File.CreateText fails when the
                    // directory does not exist.
                    Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(filepath)));
                    // Create a file to write to.
                    stream = File.CreateText(filepath);
                }
                //open it for appending
                if (stream == null) stream = File.AppendText(filepath);

                // Both branches above assign stream or throw, so this check is only a guard.
                if (stream != null)
                {
                    //Put a line at the end of the log
                    stream.WriteLine("************************************************************************");
                    //write the value
                    if (m_parameters != null && m_parameters.Count > 0)
                    {
                        // Index 0 is the first non-blank option value; for example a value of
                        // "Nightly" writes ";%JOB_NAME%=Nightly".
                        stream.WriteLine(string.Format(";%JOB_NAME%={0}", m_parameters[0]));
                    }
                }
            }
            catch
            {
                // Swallows every exception type, so the reason for the failure is not passed back
                // to the host.
                b_success = false;
            }
            finally
            {
                //close the log file
                if (stream != null) stream.Close();
            }
            return(b_success);
        }

        //Called when a job is complete.
        bool pellenix.publisher.system.IPublishingAction.ExecutePostPublishing(PublishingJob job, ref PublishingResult result)
        {
            // Nothing is done after publishing; the job result is left untouched.
            return(true);
        }

        #endregion

        #region IActionOptions

        string IActionOptions.OptionsHelp
        {
            get
            {
                return("Syntax: jobname [logfilepath]" + Environment.NewLine +
                        "\tjobname - Sentinel job name;" + Environment.NewLine +
                        "\tlogfilepath - Log file path;");
            }
        }

        //This is the core part of the IActionOptions class. This is where we tell PubCore (and the user) about what properties
        //the publishing action accepts.
        //Options are specified as an XML element:

        /*
         <options>
           <option defaultValue="M:\" description="Jobs directory" displayName="Job Directory" key="-jd" name="jobDirectory" required="true" type="file" />
            <option defaultValue="ContentPublisher" description="Workgroup name" displayName="Workgroup" key="-wg" name="workgroup" options="workgroup1|workgroup2|workgroup3" required="false" type="string" />
         </options>
         */
        //Each "option" element has several attributes:
        //  defaultValue - The default value for this option. May be empty but must be present.
        //  description - A human-readable description of what this option does.
        //  displayName - The name of this option to be displayed to the user. This should be readable as well.
        //  key - A short string key for this property. Should be preceeded by a - or a / by convention, but not required.
        //  name - A unique name for this option.
        //  required - "true" if this action is not valid if this property is not specified, "false" otherwise.
        //  type - What type this property is:
        //                          file - Pops up a file dialog
        //                          select - Generates a dropdown (see options attribute for this value)
        //                          Other values- A plain textbox.
        //  options - If type="select", this is a pipe-separated list of options in the resulting dropdown.

        //------------------------------
        //This is a convenience function for creating a "<option>" element and setting the options as we like,
        //then adding it to m_options.
        bool AddParameter(string uniqName, string displayName, bool required, string description, string key, string type, string options, string defaultValue)
        {
            // The first call resets the parameter list and command line, so defaults never mix
            // with values parsed earlier.
            if (m_options == null)
            {
                m_options = new XElement(m_pc + "options");
                m_parameters.Clear();
                m_commandline = string.Empty;
            }
            // Every attribute is written even when empty, because the host expects all of them to
            // be present.
            m_options.Add(new XElement(m_pc + "option",
                new XAttribute("name", uniqName),
                new XAttribute("displayName", displayName),
                new XAttribute("required", required.ToString()),
                new XAttribute("description", description),
                new XAttribute("key", key),
                new XAttribute("type", type),
                new XAttribute("options", options),
                new XAttribute("defaultValue", defaultValue)));

            //Build the compact command line option
            if ( !string.IsNullOrEmpty(key)  && !string.IsNullOrWhiteSpace(key) )
            {
                // Blank keys are skipped, so m_parameters holds only entries that carry text and
                // positions shift when a key is absent.
                m_parameters.Add(key);
            }
            if ( !string.IsNullOrEmpty(defaultValue) && !string.IsNullOrWhiteSpace(defaultValue) )
            {
                m_parameters.Add(defaultValue);
            }
            // With key "-wg" and default "Group" this yields "-wg Group"; when both are empty it
            // yields "" and adds nothing.
            var uiItem = string.Format("{0} {1}", key, defaultValue).Trim();
            if ( !string.IsNullOrEmpty(m_commandline) && !string.IsNullOrEmpty(uiItem) )
                m_commandline += " ";
            m_commandline += uiItem;

            return (true);
        }

        //Getter for m_options.
        //If m_options is null, initialize it with the options for this action.
        XElement IActionOptions.OptionsXML
        {
            get
            {
                // Built only once per instance; after ParseOptions has set m_options, the job's
                // options are returned instead of the defaults.
                if (m_options == null)
                {
                    //name | displayName | required | description | key | type | options | default value
                    AddParameter("jobname", "Sentinel job name", true, "", "", "string", "", "");
                    // Both defaults have empty keys and values, so m_parameters stays empty and
                    // the command line stays "".
                    AddParameter("logfilepath", "Log file path", false, "", "", "string", "", "");
                }
                return (m_options);
            }
        }
        #endregion        

        //Extracts parameters from an .pubcore file.
        //xelActions is the <actions> element, which has as children multiple <extern> elements. 
        //  Each <extern> element is a publishing action. This method iterates over those elements, looks for this plugin
        //      and extracts options from it.
        //  If no actions element is given, or no <extern> element for this plugin with an options element is found,
        //      false is returned.
        //If successful, the m_options element is updated with the options found in the <extern> element,
        //m_parameters contains all the parameters that will be passed into the plugin, and m_commandline contains the generated
        //commandline.
        bool ParseOptions(XElement xelActions)
        {
            // Returns false and leaves the previous options, parameters and command line
            // untouched.
            if (xelActions == null) return (false);

            XElement xelExtender = null;

            //Loop over all the extern actions, we only care about this script in the pipeline, though.
            var l_externs = xelActions.Safe(x => x.Elements(m_pc + "extern")).ToList();
            foreach (var xelExtern in l_externs)
            {
                var uiClass = xelExtern.Safe(x => x.Element(m_pc + "assembly")).Safe(x => x.Attribute("class"));
                // Matches the full class name exactly and case-sensitively; only the first
                // matching extern is used.
                if (uiClass != null && uiClass.Value.Equals("pellenix.publisher.plugins.CheckMacros"))
                {
                    //Extract the options, this gives us the <options> element, which contains multiple <option> elements.
                    xelExtender = xelExtern.Safe(x => x.Element(m_pc + "options"));
                    break;
                }
            }
            // Same as above: when no options element is found, the earlier state is kept.
            if (xelExtender == null) return (false);


            // Holds a reference to the job document's element rather than a copy.
            m_options = xelExtender;
            m_parameters.Clear();
            m_commandline = string.Empty;

            //Iterate over the options
            var l_options = m_options.Elements(m_pc + "option").ToList();
            foreach (var xelOption in l_options)
            {
                //Construct our command-line. By convention we're simply catting everything together.
                //If you need to guarantee ordering, you will need to set the command-line yourself,
                //and inspect the name attribute here to determine what order to place elements.

                //extract the key and value for this option
                if (!string.IsNullOrWhiteSpace(xelOption.Attribute("key").Value)) m_parameters.Add(xelOption.Attribute("key").Value);
                // A present but blank key adds nothing, so the values shift down to lower indexes
                // in m_parameters.
                if (!string.IsNullOrWhiteSpace(xelOption.Value)) m_parameters.Add(xelOption.Value);
                //construct a command line
                var uiItem = string.Format("{0} {1}", xelOption.Attribute("key").Value, xelOption.Value).Trim();
                // Options whose key and value are both blank add no extra space to the command
                // line.
                if ( !string.IsNullOrWhiteSpace(uiItem) )
                {
                    if (!string.IsNullOrEmpty(m_commandline)) m_commandline += " ";
                    m_commandline += uiItem;
                }
            }

            return (true);
        }

        /// <summary>
        /// Every element lookup is done in this namespace; elements without it are not found.
        /// </summary>
        protected XNamespace m_pc = "http://www.pellenix.com/namespaces/pubcore";
        protected List<string> m_parameters = new List<string>();
        protected string m_commandline = string.Empty;
        protected XElement m_options;
    }
}
