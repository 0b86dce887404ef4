/*
 * Two segment types implement qh explicitly, so their members can only be reached through a qh
 * reference. Both return true from __n53c18ddc2bd416a203b8b613 and return text looked up by a
 * numeric resource key. The help segment passes two calls to gj.cts().bro with itself as the only
 * argument. The link segment ignores one of those calls and throws on the other.
 */
using System;

namespace ClipEditor.Views
{
	internal sealed partial class HelpSegment : vq, qh
	{
		fh qh.__nf0eb1ae6ebbfec691c728c35()
        {
            // Returns fh value 0. HelpLinkSegment returns 2.
            return (fh)0;
        }

        string qh.__n1b5bc8f44198c2aeb8b0feb3()
        {
            return ResourceStrings4.GetString(885938786);
        }

        void qh.__n68e14a696dcc2658bfd4a16b()
        {
            // Any value that bro returns is discarded.
            gj.cts().bro(gj.ctt(), "g'r7MF`hnP", new object[] { this }, null, null);
        }

        qh qh.__n4ff443183a48179edf044656()
        {
            // The result of bro is cast to qh, so a result of any other type raises
            // InvalidCastException, while null passes through.
            return (qh)gj.cts().bro(gj.ctt(), "&+XpgF`hnP", new object[] { this }, null, null);
        }

        bool qh.__n53c18ddc2bd416a203b8b613()
        {
            return true;
        }

        /// <summary>
        /// Handlers are neither added nor removed, so no event ever reaches them.
        /// </summary>
        void qh.__n8fe81d1fc1c6248655a85e35(EventHandler handler)
        {
        }

        void qh.__n37b07b675f8e588cb4ebffab(EventHandler handler)
        {
        }
	}
	internal sealed partial class HelpLinkSegment : vq, qh
	{
		fh qh.__nf0eb1ae6ebbfec691c728c35()
        {
            return (fh)2;
        }

        string qh.__n1b5bc8f44198c2aeb8b0feb3()
        {
            // This uses a different resource key from HelpSegment.
            return ResourceStrings4.GetString(885937695);
        }

        /// <summary>
        /// Unlike HelpSegment, nothing is forwarded to gj here.
        /// </summary>
        void qh.__n68e14a696dcc2658bfd4a16b()
        {
        }

        qh qh.__n4ff443183a48179edf044656()
        {
            // Always throws. Callers must not use this member on a link segment.
            throw new NotSupportedException();
        }

        bool qh.__n53c18ddc2bd416a203b8b613()
        {
            return true;
        }

        void qh.__n8fe81d1fc1c6248655a85e35(EventHandler handler)
        {
        }

        void qh.__n37b07b675f8e588cb4ebffab(EventHandler handler)
        {
        }
	}
}
