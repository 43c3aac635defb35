using System;
using System.Collections;
using System.Xml.Serialization;
using Ixlerex.Verbot4;

namespace Verbot4Library
{
	/// <summary>
	/// A schedule file: events, each an input sent to the bot at a time of day ("HH:mm") or at
	/// one date and time ("yyyy-MM-dd HH:mm").
	/// </summary>
	public class Schedule
	{
		[XmlArrayItem(typeof(ScheduleEvent))]
		public ArrayList Events = new ArrayList();

		public Schedule()
		{
		}

		public Schedule(string path)
		{
			Schedule loaded = (Schedule)new XMLToolbox(typeof(Schedule)).LoadXML(path);
			if (loaded != null)
			{
				Events = loaded.Events;
			}
		}

		/// <summary>
		/// The inputs of the events due in the current minute.
		/// </summary>
		public ArrayList GetCurrentEvents()
		{
			DateTime now = DateTime.Now;
			ArrayList inputs = new ArrayList();
			foreach (ScheduleEvent scheduleEvent in Events)
			{
				string time = (scheduleEvent.Time ?? "").Trim();
				if (time == now.ToString("HH:mm") || time == now.ToString("yyyy-MM-dd HH:mm"))
				{
					inputs.Add(scheduleEvent.Input);
				}
			}
			return inputs;
		}
	}

	public class ScheduleEvent
	{
		[XmlAttribute]
		public string Time = "";
		[XmlAttribute]
		public string Input = "";
	}
}
