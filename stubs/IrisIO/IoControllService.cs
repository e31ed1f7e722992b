// Stand-in for the IO board: keeps and prints the lamp states; the presence sensor reads SensorVal,
// which a test sets.
using System;

namespace IrisIO
{
    public class IoControllService
    {
        public volatile int SensorVal = 0;
        public bool Green, Red, Yellow, YellowFlash;

        public void GreenOff() { Set("green", ref Green, false); }
        public void RedOff() { Set("red", ref Red, false); }
        public void YellowOn() { Set("yellow", ref Yellow, true); }
        public void setYellowFlash(bool flash) { Set("yellow flash", ref YellowFlash, flash); }

        public int getSensorVal()
        {
            return SensorVal;
        }

        private static void Set(string lamp, ref bool state, bool value)
        {
            state = value;
            Console.WriteLine("[io] " + lamp + (value ? " on" : " off"));
        }
    }
}
