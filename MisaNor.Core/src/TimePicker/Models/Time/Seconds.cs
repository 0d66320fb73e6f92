/*
 * Seconds column whose InitValues fills the selectable values 0 through 59.
 */
namespace MisaNor.Core.TimePicker.Models.Time
{
    public class Seconds : BaseTime
    {
        public override int GetMaxValue()
        {
            return 59;
        }

        public Seconds(TimePickerColors colors, int selectedValue) : base(colors, selectedValue)
        {
        }
    }
}
