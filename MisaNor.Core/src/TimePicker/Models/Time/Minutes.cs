/*
 * Minutes column whose InitValues fills the selectable values 0 through 59.
 */
namespace MisaNor.Core.TimePicker.Models.Time
{
    public class Minutes : BaseTime
    {
        public override int GetMaxValue()
        {
            return 59;
        }

        public Minutes(TimePickerColors colors, int selectedValue) : base(colors, selectedValue)
        {
        }
    }
}
