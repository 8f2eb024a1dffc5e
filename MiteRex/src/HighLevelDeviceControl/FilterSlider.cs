/*
 * Declares an empty type with only a parameterless constructor and no state.
 */
using MiteRex.LowLevelDeviceControl;
using MiteRex.Properties;
using System.IO.Ports;

namespace MiteRex.HighLevelDeviceControl
{
    public class FilterSlider
    {
        public FilterSlider()
        {

        }
    }
}
