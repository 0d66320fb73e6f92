
namespace MisaNor.Core.Wrapper.Orders.Management
{
    /// <summary>
    /// The header to group the bills at the bill management.
    /// </summary>
    public class BillHeader : BillTemplate, ICloseable
    {
        /// <inheritdoc />
        public override bool IsVisible
        {
            // Bill headers are always visible, and writes are ignored; only IsOpen can change.
            get => true;
            set
            {
            }
        }

        /// <inheritdoc />
        public bool IsOpen { get; set; }

        /// <inheritdoc />
        public bool ShowPrineroRed
        {
            // This is always true, and writes are ignored.
            get => true;
            set
            {
            }
        }

        /// <summary>
        /// Gets or sets the title to display.
        /// </summary>
        public string Title { get; set; }

        /// <summary>
        /// Initializes the new instance of the <see cref="BillHeader"/>-class.
        /// </summary>
        /// <param name="title">The title to display.</param>
        public BillHeader(string title)
        {
            Title = title;
            IsOpen = true;
        }
    }
}
