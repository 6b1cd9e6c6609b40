using System.ComponentModel;

namespace Evvovik
{
    /// <remarks>Use when specifying <see cref="IDataProducer.Data"/>.</remarks>
    public class DataEventArgs : ComponentModel.HandledEventArgs
    {
        /// <summary>
        /// Initializes a new instance of the DataEventArgs class.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public DataEventArgs()
            : base(false)
        { }

        /// <summary>
        /// Initializes a new instance of the DataEventArgs class.
        /// </summary>
        /// <param name="data">The data.</param>
        public DataEventArgs(byte[] data)
            : base(false)
        {
            // The array is stored by reference, so later changes to it are visible through Data.
            this.Data = data;
        }

        /// <summary>
        /// Gets or sets the data.
        /// </summary>
        public byte[] Data { get; [EditorBrowsable(EditorBrowsableState.Never)] set; }

        /// <summary>Returns a string that represents the current object.</summary>
        /// <returns>A string that represents the current object.</returns>
        public override string ToString()
        {
            // For example {0x0A, 0xFF} becomes "0x0A FF". Null or empty data gives just "0x".
            return "0x" + DataExtensions.ToString(this.Data, "X2", " ");
        }
    }
}
