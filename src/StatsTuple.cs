/*
 * Holds a message count, the time it was taken, and a per-second rate.
 */
using System;

namespace IBosa
{
	class StatsTuple
	{
		public Int64 MessageCount;
		public DateTime TimeStamp;
		public Double MsgPerSec;
	}
}
