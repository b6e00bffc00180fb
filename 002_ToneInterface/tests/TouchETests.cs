/*
 * Exercises a TouchE against an in-memory Brewer, one per test on its own loopback address.
 * Settings are written through one TouchE and checked through a new one, so they must survive
 * conversion to big-endian integers in the brewer's parameter store. Program data is checked for
 * its scaling and for zeros when the reply has the wrong size. Recipes written through a Touch03
 * are read back through a TouchE, since the brewer keeps the same recipe bytes for both types.
 */
using System;
using System.Buffers.Binary;
using System.Linq;
using ToneBrewer;
using ToneInterface;
using ToneInterface.TouchE;
using Xunit;
using Touch03 = ToneInterface.Touch03.Touch03;

namespace ToneInterfaceTests
{
    /// <summary>
    /// A TouchE against the brewer stand-in; each test has its own loopback address.
    /// </summary>
    public class TouchETests
    {
        [Fact]
        public void TemperatureControlGridStartsAtZerosAndReadsBackOnANewTouchE()
        {
            Brewer brewer = new Brewer("127.0.0.21", "TouchE", "bar right", "20001");
            brewer.Start();
            try
            {
                TouchE tone = new TouchE("127.0.0.21");
                // The loops below index the grid 7 by 5, which gives 35 cells. The brewer has no
                // stored value yet, and the test expects every cell to be zero.
                TemperatureControlSetting[,] grid = tone.TemperatureControlSetting;
                Assert.Equal(35, grid.Length);
                foreach (TemperatureControlSetting cell in grid)
                {
                    Assert.Equal(0, cell.FlowDiffGainValue);
                    Assert.Equal(new double[6], cell.PhaseCompensationValues);
                }
                tone.TemperatureControlSetting = grid;

                // Quarters and eighths survive the sending in thousandths exactly.
                for (int f = 0; f < 7; f++)
                {
                    for (int p = 0; p < 5; p++)
                    {
                        // For f = 2 and p = 1 this gives a gain of 2.25 and compensation values
                        // 21, -21.125, 21.25, -21.375, 21.5 and -21.625, the sign alternating with
                        // v.
                        grid[f, p] = new TemperatureControlSetting { FlowDiffGainValue = f + p / 4.0, PhaseCompensationValues = Enumerable.Range(0, 6).Select(v => (v % 2 == 0 ? 1 : -1) * (f * 10 + p + v / 8.0)).ToArray() };
                    }
                }
                tone.TemperatureControlSetting = grid;

                // The grid is read through a new TouchE so that the values come from the brewer,
                // not from the grid object written above.
                TemperatureControlSetting[,] read = new TouchE("127.0.0.21").TemperatureControlSetting;
                for (int f = 0; f < 7; f++)
                {
                    for (int p = 0; p < 5; p++)
                    {
                        Assert.Equal(grid[f, p].FlowDiffGainValue, read[f, p].FlowDiffGainValue);
                        Assert.Equal(grid[f, p].PhaseCompensationValues, read[f, p].PhaseCompensationValues);
                    }
                }
            }
            finally
            {
                brewer.Stop();
            }
        }

        [Fact]
        public unsafe void PressureControlAndWaterHeaterPowerReadBackOnANewTouchE()
        {
            Brewer brewer = new Brewer("127.0.0.22", "TouchE", "bar right", "20002");
            brewer.Start();
            try
            {
                TouchE tone = new TouchE("127.0.0.22");
                // The gains are sent in thousandths. For kp, 1.013 times 1000 rounds to 1013 and
                // reads back as 1013 / 1000.0 = 1.013; kd of -0.05 goes out as -50.
                PressureControlSetting pressure = new PressureControlSetting { kp = 1.013, ki = 0.2, kd = -0.05 };
                for (int i = 0; i < 10; i++)
                {
                    // The offsets run -20, -13, and so on up to 43. They follow the three gains as
                    // plain integers, 13 values in parameter 22.
                    pressure.offsetArr[i] = i * 7 - 20;
                }
                tone.PressureControlSetting = pressure;
                // A negative low level checks that the sign survives the round trip.
                tone.WaterHeaterPower = new WaterHeaterPower { LowLevel = -150, HighLevel = 2400 };

                TouchE again = new TouchE("127.0.0.22");
                PressureControlSetting read = again.PressureControlSetting;
                Assert.Equal((1.013, 0.2, -0.05), (read.kp, read.ki, read.kd));
                for (int i = 0; i < 10; i++)
                {
                    Assert.Equal(i * 7 - 20, read.offsetArr[i]);
                }
                // WaterHeaterPower is a struct, so Equal compares both levels.
                Assert.Equal(new WaterHeaterPower { LowLevel = -150, HighLevel = 2400 }, again.WaterHeaterPower);
            }
            finally
            {
                brewer.Stop();
            }
        }

        [Fact]
        public void ProgramDataIsScaledFromParameter21AndZeroForAReplyOfAnotherSize()
        {
            Brewer brewer = new Brewer("127.0.0.23", "TouchE", "bar right", "20003");
            brewer.Start();
            try
            {
                // Fourteen values make 56 bytes. The expected results include 150 to 1.5, 600 to
                // 60.0 and 32050 to 320.5.
                int[] raw = { 100, 1215, 1200, 1190, 2500, 300, 250, 48, 475, 150, 140, 600, 32050, 30000 };
                byte[] data = new byte[raw.Length * 4];
                for (int i = 0; i < raw.Length; i++)
                {
                    BinaryPrimitives.WriteInt32BigEndian(data.AsSpan(4 * i), raw[i]);
                }
                brewer.SetParameter(21, data);

                TouchE tone = new TouchE("127.0.0.23");
                ProgramData programData = tone.ProgramData;
                Assert.Equal(new[] { 10.0, 121.5, 120.0, 119.0, 2.5, 30.0, 25.0, 4.8, 4.75, 1.5, 1.4, 60.0, 320.5, 300.0 }, new[] { programData.ProgramTime, programData.TemperatureSetpoint, programData.TemperatureActualValueNtc, programData.TemperatureActualValueEfast, programData.EfastVoltage, programData.WaterHeatPowerSetpoint, programData.WaterHeatPowerActualValue, programData.FlowSetpoint, programData.FlowActualValue, programData.PressureSetpoint, programData.PressureActualValue, programData.PumpMotorSetpoint, programData.VolumeTotalActualValue, programData.VolumeOutActualValue });

                // The first 40 bytes are ten values, the size of a Touch03 reply; a TouchE is
                // expected to treat that as another size and read zero.
                brewer.SetParameter(21, data.Take(40).ToArray());
                Assert.Equal(0, tone.ProgramData.TemperatureSetpoint);
            }
            finally
            {
                brewer.Stop();
            }
        }

        [Fact]
        public void RecipesOfATouchEAreReadFromTheBrewer()
        {
            Brewer brewer = new Brewer("127.0.0.24", "TouchE", "bar right", "20004");
            brewer.Start();
            try
            {
                // The recipe is read back from slot 3, the slot its Number names. The empty
                // VesselType goes out as a zero length with no bytes.
                Touch03Recipe recipe = new Touch03Recipe(1) { Number = 3, Name = "tea mild", TimeStamp = "261213120000", VesselType = "", BeverageType = "tea", Volume = 300 };
                recipe.DataPoints[0] = new DataPoint { time = 300, flow = 80, temperature = 353, phase = "bloom" };
                // The brewer stores recipe bytes whatever its type, so a recipe written through a
                // Touch03 can be read by a TouchE.
                new Touch03("127.0.0.24").SetRecipe(recipe);

                TouchE tone = new TouchE("127.0.0.24");
                Assert.Equal(("tea mild", 300), (tone.GetRecipe(3).Name, tone.GetRecipe(3).Volume));
                Assert.Equal(recipe.DataPoints, tone.GetRecipe(3).DataPoints);
                // Slot 4 is outside 0 to 3, so the brewer replies with status 1 and no recipe
                // comes back.
                Assert.Null(tone.GetRecipe(4));
            }
            finally
            {
                brewer.Stop();
            }
        }
    }
}
