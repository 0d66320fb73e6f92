/*
 * Hours column offering 0 to 23, or 0 to 24 when built with include24Hours so that a full 24-hour
 * span can be picked.
 */
namespace MisaNor.Core.TimePicker.Models.Time
{
    public class Hours : BaseTime
    {
        private readonly bool _include24Hours;

        public override int GetMaxValue()
        {
            return _include24Hours ? 24 : 23;
        }

        public Hours(TimePickerColors colors, int selectedValue, bool include24Hours) : base(colors, selectedValue)
        {
            _include24Hours = include24Hours;
        }
    }
}
