using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using ToneBrewer;
using ToneInterface;
using ToneInterface.Touch03;
using ToneInterface.TouchE;
using Xunit;

namespace ToneInterfaceTests
{
    public class DeviceManagerTests
    {
        [Fact]
        public void BrewersAreListedByEveryStartedManagerAndDroppedWhenSilent()
        {
            Brewer touch03Brewer = new Brewer("127.0.0.31", "Touch03", "bar left", "30001");
            Brewer touchEBrewer = new Brewer("127.0.0.32", "TouchE", "bar right", "30002");
            DeviceManager first = new DeviceManager();
            DeviceManager second = new DeviceManager();
            first.Start();
            touch03Brewer.Start();
            touchEBrewer.Start();
            try
            {
                List<ToneDevice> found = WaitFor(first, devices => devices.Count(device => device.IpAddress == "127.0.0.31" || device.IpAddress == "127.0.0.32") == 2);
                ToneDevice touch03 = found.Single(device => device.IpAddress == "127.0.0.31");
                ToneDevice touchE = found.Single(device => device.IpAddress == "127.0.0.32");
                Assert.IsType<Touch03>(touch03);
                Assert.Equal((DeviceType.Touch03, "bar left"), (touch03.DeviceType, touch03.Name));
                Assert.IsType<TouchE>(touchE);
                Assert.Equal((DeviceType.TouchE, "bar right"), (touchE.DeviceType, touchE.Name));

                second.Start();
                WaitFor(second, devices => devices.Count(device => device.IpAddress == "127.0.0.31" || device.IpAddress == "127.0.0.32") == 2);

                touchEBrewer.Stop();
                // Reading ToneDevices removes entries that have been silent for over five seconds,
                // so this passes after about five to six seconds, well inside WaitFor's 15 s.
                found = WaitFor(first, devices => !devices.Any(device => device.IpAddress == "127.0.0.32"));
                // Heard only refreshes the time of an address it already knows, so the Touch03
                // object found first is still the one listed.
                Assert.Same(touch03, found.Single(device => device.IpAddress == "127.0.0.31"));
            }
            finally
            {
                first.Stop();
                second.Stop();
                touch03Brewer.Stop();
                touchEBrewer.Stop();
            }
        }

        /// <summary>
        /// Polls the manager's list for up to 15 s until the condition holds.
        /// </summary>
        private static List<ToneDevice> WaitFor(DeviceManager manager, Func<List<ToneDevice>, bool> condition)
        {
            Stopwatch stopwatch = Stopwatch.StartNew();
            List<ToneDevice> devices = manager.ToneDevices;
            // Each pass takes a fresh copy, since ToneDevices builds a new list and prunes silent
            // brewers on every read. The final assert fails the test if 15 s pass without the
            // condition holding.
            while (!condition(devices) && stopwatch.Elapsed < TimeSpan.FromSeconds(15))
            {
                Thread.Sleep(200);
                devices = manager.ToneDevices;
            }
            Assert.True(condition(devices));
            return devices;
        }
    }
}
