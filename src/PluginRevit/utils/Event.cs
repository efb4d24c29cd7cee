/*
 * A named event that carries optional key/value data; the dictionary is created on the first set,
 * so get returns null until something is stored.
 */
using System.Collections.Generic;

namespace PluginRevit
{
    public class Event
    {
		private dynamic data;

		public virtual string type
		{
			get;
			set;
		}

		public Event(string type)
		{
			this.type = type;
		}

		public virtual dynamic get(string name)
		{
			if(data == null)
				return null;

			return data[name];
		}

	    public virtual void set<T>(string name, T value)
	    {
			if (data == null)
			{
				data = new Dictionary<string, object>();
			}

			data[name] = value;
		}
    }
}
