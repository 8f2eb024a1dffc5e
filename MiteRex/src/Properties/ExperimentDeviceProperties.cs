/*
 * Holds one instance of each high-level device controller, so experiment code can reach all of its
 * hardware through a single object.
 */
using MiteRex.HighLevelDeviceControl;

namespace MiteRex.Properties{
    public class ExperimentDeviceProperties{
        public ZStage ZStage;
        public XStage XStage;
        public LightControl LightControl;
        public LinearEncoder LinearEncoder;
        public XYStage XYStage;
        public DeviceController DeviceController;

    }

}
