using System;

namespace Syretec.LpWan.Configurator.Services
{
    /// <summary>
    /// Progress for operations.
    /// </summary>
    public class PercentProgress
    {
        /// <summary>
        /// Creates instance of the progress
        /// </summary>
        /// <param name="description">Progress description</param>
        /// <param name="percent">Progress</param>
        public PercentProgress(string description, Percent percent)
        {
            // Description is stored as given, with no null check.
            Description = description;
            Percent = percent; ;
        }
        /// <summary>
        /// Description
        /// </summary>
        public string Description { get; private set; }
        /// <summary>
        ///  progress percent.
        /// </summary>
        public Percent Percent { get; private set; }
    }

    /// <summary>
    /// Percent
    /// </summary>
    public struct Percent
    {
        /// <summary>
        /// Creates instance
        /// </summary>
        /// <param name="value"> value 0..100</param>
        /// <exception cref="ArgumentOutOfRangeException">
        ///     if value greater than 100.
        /// </exception>
        public Percent(byte value)
        {
            // Byte is never negative, so only the upper bound needs checking. Both 0 and 100 are
            // accepted, while 101 throws.
            if (value > 100)
                throw new ArgumentOutOfRangeException("value", "Has to be in range [0, 100]");

            Value = value;
        }
        /// <summary>
        /// Read-only, so a value can't leave the range after construction. As a struct,
        /// default(Percent) skips the constructor and holds 0, which is still in range.
        /// </summary>
        public byte Value { get; }
    }

}
