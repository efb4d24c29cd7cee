/*
 * Parses and builds the strings sent over the pipe, in three formats picked by an 8-character
 * prefix. pipetext and pipejson use fixed-width header fields separated by '|', and pipejson
 * carries a JSON object with data and options after them. purejson puts every field into one JSON
 * object after the prefix, with subtype stored under the key "type".
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Microsoft.Win32;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace PluginRevit
{
    public class PipeMessage
    {
        public string type;
        public string subtype;
        public string command;
        public string id;
        public dynamic data;
        public dynamic options;

        public PipeMessage(string message = null)
        {
            // With no message, data and options start as empty JObjects so callers can add
            // properties; the other fields stay null.
            if (message == null)
            {
                this.data = new JObject();
                this.options = new JObject();
                return;
            }

            // Input shorter than 8 characters makes Substring throw. An unrecognised prefix leaves
            // every field except type unset.
            this.type = message.Substring(0, 8);

            if (this.type == "pipetext" || this.type == "pipejson")
            {
                // Offsets match the layout createPipeString writes. For example, 'pipetext|
                // 42|  render|    open|hello' gives id '      42', subtype '  render', command '
                // open' and data 'hello'; the padding is not trimmed.
                this.id = message.Substring(9, 8);
                this.subtype = message.Substring(18, 8);
                this.command = message.Substring(27, 8);
                this.data = message.Substring(36);

                if (this.type == "pipejson")
                {
                    var json = JsonConvert.DeserializeObject(this.data);
                    this.data = json.data;
                    this.options = json.options;
                }
            }
            else if (this.type == "purejson")
            {
                dynamic json = JsonConvert.DeserializeObject(message.Substring(9));
                this.data = json.data;
                this.options = json.options;
                this.subtype = json.type;
                this.command = json.command;
                this.id = json.id;
            }
        }

        public string createPipeString(string type = "pipetext")
        {
            // The format comes from the parameter, not the type field; an unknown format returns
            // an empty string.
            if (type == "pipetext")
            {
                // PadLeft never shortens, so a field longer than 8 characters shifts the offsets
                // the constructor reads.
                return type + "|" + id.PadLeft(8) + "|" + subtype.PadLeft(8) + "|" + command.PadLeft(8) + "|" + data.ToString();
            }
            else if (type == "pipejson")
            {
                var json = new JObject();
                json["data"] = data;
                json["options"] = options;

                return type + "|" + id.PadLeft(8) + "|" + subtype.PadLeft(8) + "|" + command.PadLeft(8) + "|" + json.ToString();
            }
            else if (type == "purejson")
            {
                var message = new JObject();
                message["data"] = data;
                message["id"] = id;
                message["type"] = subtype;
                message["options"] = options;
                message["command"] = command;

                return type + "|" + message.ToString();
            }

            return "";
        }
    }
}
