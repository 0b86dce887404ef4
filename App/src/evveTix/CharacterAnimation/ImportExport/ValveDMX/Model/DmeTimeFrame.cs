/*
 * Interval of an animation clip, held as TimeSpan duration, start and offset plus a float scale;
 * start and offset default to zero, scale to one.
 */
using System;

namespace evveTix.CharacterAnimation.ImportExport.ValveDMX.Model
{
	//https://developer.valvesoftware.com/wiki/DMX/Binary#Attribute_types_which_you_may_see

	// Interval in which an animation clip occurs
	class DmeTimeFrame : DmxElement
    {
        public TimeSpan duration;
        public TimeSpan start = TimeSpan.Zero;
        public TimeSpan offset = TimeSpan.Zero;
        public float scale = 1;

        public DmeTimeFrame()
        {
        }
    }
}
