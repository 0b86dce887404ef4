using System;

namespace Modes
{
    /// <summary>
    /// Describes one of several predefined skeleton models types
    /// </summary>
    internal enum HumanModelDefinition
    {
        /// <summary>
        /// Single actor skeleton derived from the first generation Human model
        /// </summary>
        One = 1,
        /// <summary>
        /// Single actor skeleton derived from the second generation Human model
        /// </summary>
        Two = 2,
        /// <summary>
        /// Single actor skeleton derived from the third generation Human model
        /// </summary>
        Three = 3,
        /// <summary>
        /// Single actor skeleton derived from the fourth generation Human model
        /// </summary>
        Four = 4,
        /// <summary>
        /// Single actor skeleton derived from the fifth generation Human model
        /// </summary>
        Five = 5,
        /// <summary>
        /// Single actor skeleton derived from the sixth generation Human model
        /// </summary>
        Six = 6,
    };
}
