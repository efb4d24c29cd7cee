/*
 * Keeps callbacks per event type under ever-increasing integer ids. on returns the id that off
 * needs to remove the callback, and trigger calls each callback registered for the event's type.
 */
using System;
using System.Collections.Generic;

namespace PluginRevit
{
    internal class EventHandler
    {
		private Dictionary<string, Dictionary<int, EventCallBack>> _on = new Dictionary<string, Dictionary<int, EventCallBack>>();
		private int id;

		public void doCallback(EventCallBack cb, Event ev)
		{
			cb(ev);
		}

		public int on(string type, EventCallBack cb)
		{
			id++;
			if (!_on.ContainsKey(type))
			{
				_on[type] = new Dictionary<int, EventCallBack>();
			}

			_on[type][id] = cb;
			return id;
		}

		public void off(string type, int id)
		{
			try
			{
				_on[type].Remove(id);
			}
			catch
			{

			}
		}

		public void trigger(Event ev)
    	{
			// Throws if no callback was ever registered for this type.
			foreach (KeyValuePair<int, EventCallBack> entry in _on[ev.type])
			{
				doCallback(entry.Value, ev);
			}
		}
    }
}
