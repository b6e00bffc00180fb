/*
 * Drives a Touch03 against an in-memory Brewer, one per test on its own loopback address, so the
 * TCP listeners on port 41000 never clash. Each test writes through one Touch03 and reads back
 * through a new one, so the values must pass through the brewer's recipe slots or parameter store.
 * Reads of missing slots, absent parameters or hosts where nothing listens are checked to give
 * null, defaults or zeros.
 */
using System;
using System.Buffers.Binary;
using System.Linq;
using ToneBrewer;
using ToneInterface;
using ToneInterface.Touch03;
using Xunit;

namespace ToneInterfaceTests
{
    /// <summary>
    /// A Touch03 against the brewer stand-in; each test has its own loopback address.
    /// </summary>
    public class Touch03Tests
    {
        [Fact]
        public void RecipeSentWithSetRecipeComesBackFromANewTouch03()
        {
            Brewer brewer = new Brewer("127.0.0.11", "Touch03", "bar left", "10001");
            brewer.Start();
            try
            {
                Touch03 tone = new Touch03("127.0.0.11");
                // A new Brewer fills all four slots with a coffee recipe of two data points each.
                Assert.All(Enumerable.Range(0, 4), slot => Assert.NotEmpty(tone.GetRecipe(slot).DataPoints));
                // Slot 2 starts as the brewer's "coffee bold" (strengths index 2), so this proves
                // that the later write changes it.
                Assert.NotEqual("coffee mild", tone.GetRecipe(2).Name);

                // The recipe is later read back from slot 2, the slot its Number names.
                Touch03Recipe recipe = new Touch03Recipe(3) { Number = 2, Name = "coffee mild", TimeStamp = "261213120000", VesselType = "flat", BeverageType = "coffee", Volume = 500 };
                recipe.DataPoints[0] = new DataPoint { time = 112, flow = 80, temperature = 364, phase = "bloom" };
                recipe.DataPoints[1] = new DataPoint { time = 200, flow = 0, temperature = 0, phase = "turbulence" };
                recipe.DataPoints[2] = new DataPoint { time = 410, flow = 50, temperature = 362, phase = "extraction" };
                tone.SetRecipe(recipe);
                // The Touch03 is expected to hand back the very object given to SetRecipe, not a
                // fresh parse.
                Assert.Same(recipe, tone.GetRecipe(2));

                Touch03 again = new Touch03("127.0.0.11");
                Touch03Recipe read = again.GetRecipe(2);
                Assert.Equal((2, "coffee mild", "261213120000", "flat", "coffee", 500), (read.Number, read.Name, read.TimeStamp, read.VesselType, read.BeverageType, read.Volume));
                Assert.Equal(recipe.DataPoints, read.DataPoints);
                // Slot 4 is outside the brewer's 0 to 3, so the brewer replies with status 1,
                // ComInterface returns null and no recipe comes back.
                Assert.Null(again.GetRecipe(4));
                Assert.Null(new Touch03("127.0.0.99").GetRecipe(0));
            }
            finally
            {
                brewer.Stop();
            }
        }

        [Fact]
        public void ServiceValuesWrittenOnOneTouch03ReadBackOnANewOne()
        {
            Brewer brewer = new Brewer("127.0.0.12", "Touch03", "bar left", "10002");
            brewer.Start();
            try
            {
                Touch03 tone = new Touch03("127.0.0.12");
                // The Brewer keeps the name and serial number from its constructor as parameters 1
                // and 2.
                Assert.Equal(("bar left", "10002", "127.0.0.12"), (tone.Name, tone.SerialNumber, tone.IpAddress));

                tone.Set = new Set { name = "coffee spring season", timeStamp = "261213120000" };
                tone.Name = "bar right";
                tone.SerialNumber = "12345";
                tone.Location = new Location { site = "Utrecht", place = "upper level" };
                // The brewer starts with a flow correction of 1000 thousandths in parameter 9; the
                // value set here must read back as exactly 1.013.
                tone.FlowCorrection = 1.013;
                tone.TemperatureCorrection = -3;

                // This new Touch03 must get every value from the brewer, which stores a written
                // parameter under any identifier as given.
                Touch03 again = new Touch03("127.0.0.12");
                Assert.Equal(new Set { name = "coffee spring season", timeStamp = "261213120000" }, again.Set);
                Assert.Equal(("bar right", "12345"), (again.Name, again.SerialNumber));
                Assert.Equal(new Location { site = "Utrecht", place = "upper level" }, again.Location);
                Assert.Equal(1.013, again.FlowCorrection);
                Assert.Equal(-3, again.TemperatureCorrection);
            }
            finally
            {
                brewer.Stop();
            }
        }

        [Fact]
        public void TemperatureControlSettingIsTheDefaultUntilOneIsWritten()
        {
            Brewer brewer = new Brewer("127.0.0.13", "Touch03", "bar left", "10003");
            brewer.Start();
            try
            {
                TemperatureControlSetting defaults = new TemperatureControlSetting();
                defaults.setDefault();
                Touch03 tone = new Touch03("127.0.0.13");
                // At first the brewer holds no such parameter, so it replies with status 1 and
                // readParameter yields an empty value; the test expects that to read as the
                // setDefault values.
                Assert.Equal(defaults, tone.TemperatureControlSetting);

                TemperatureControlSetting written = new TemperatureControlSetting { kp = 3.5, ki = 0.25, kd = 1, ku = 2 };
                tone.TemperatureControlSetting = written;
                Assert.Equal(written, new Touch03("127.0.0.13").TemperatureControlSetting);
            }
            finally
            {
                brewer.Stop();
            }
        }

        [Fact]
        public void ProgramDataIsScaledFromParameter21AndZeroForAReplyOfAnotherSize()
        {
            Brewer brewer = new Brewer("127.0.0.14", "Touch03", "bar left", "10004");
            brewer.Start();
            try
            {
                // Ten big-endian values make 40 bytes. The expected results scale them, for
                // example 1215 to 121.5, 2500 to 2.5 and 475 to 4.75.
                int[] raw = { 100, 1215, 1200, 1190, 2500, 300, 250, 48, 475, 15 };
                byte[] data = new byte[raw.Length * 4];
                for (int i = 0; i < raw.Length; i++)
                {
                    BinaryPrimitives.WriteInt32BigEndian(data.AsSpan(4 * i), raw[i]);
                }
                brewer.SetParameter(21, data);

                Touch03 tone = new Touch03("127.0.0.14");
                ProgramData programData = tone.ProgramData;
                Assert.Equal(new[] { 10.0, 121.5, 120.0, 119.0, 2.5, 30.0, 25.0, 4.8, 4.75, 1.5 }, new[] { programData.ProgramTime, programData.TemperatureSetpoint, programData.TemperatureActualValueNtc, programData.TemperatureActualValueEfast, programData.EfastVoltage, programData.WaterHeatPowerSetpoint, programData.WaterHeatPowerActualValue, programData.FlowSetpoint, programData.FlowActualValue, programData.ValveSetpoint });

                // Four bytes hold one value instead of ten. The same Touch03 is read again, so
                // ProgramData is expected to query parameter 21 on each access and to give zero
                // for a reply of this size.
                brewer.SetParameter(21, new byte[] { 0, 0, 4, 191 });
                Assert.Equal(0, tone.ProgramData.TemperatureSetpoint);
            }
            finally
            {
                brewer.Stop();
            }
        }

        [Fact]
        public void UpgradeFirmwareIsTakenByTheBrewerAndFailsWhereNothingListens()
        {
            Brewer brewer = new Brewer("127.0.0.15", "Touch03", "bar left", "10005");
            brewer.Start();
            try
            {
                // The brewer takes any image and replies with status 0, which upgradeFirmware
                // returns as 0; the brewer then stays silent for two seconds.
                Assert.Equal(0, new Touch03("127.0.0.15").UpgradeFirmware(new byte[] { 1, 2, 3 }));
                // The failed connect is caught and gives -1; the test checks only that the result
                // is not 0.
                Assert.NotEqual(0, new Touch03("127.0.0.99").UpgradeFirmware(new byte[] { 1, 2, 3 }));
            }
            finally
            {
                brewer.Stop();
            }
        }
    }
}
