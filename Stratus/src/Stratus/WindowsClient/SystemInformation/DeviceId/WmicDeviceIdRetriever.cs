/*
 * Reads the hardware UUID with a wmic csproduct query, retrying briefly. The first non-empty
 * answer is cached on the instance, so later calls skip launching the process.
 */
using System.Threading;
using Optional;

namespace Stratus.WindowsClient.SystemInformation.DeviceId
{
    public class WmicDeviceIdRetriever : Interfaces.IDeviceIdRetriever
    {
        private string _deviceId;

        public Option<string> RetrieveDeviceId()
        {
            if (string.IsNullOrEmpty(_deviceId))
            {
                // There are up to five attempts, with a one-second sleep after each empty result,
                // including the last. A total failure therefore blocks for about five seconds, and
                // the next call tries again.
                for (var i = 0; i < 5; i++)
                {
                    _deviceId = WMIHandler.GetWMIInfo("csproduct", "uuid");
                    if (!string.IsNullOrEmpty(_deviceId))
                    {
                        break;
                    }

                    Thread.Sleep(1000);
                }
            }

            if (!string.IsNullOrEmpty(_deviceId))
            {
                // The cached value stays untrimmed; only the returned copy loses the whitespace
                // around the raw output line.
                return Option.Some(_deviceId.Trim());
            }
            
            return Option.None<string>();
        }

    }
}
