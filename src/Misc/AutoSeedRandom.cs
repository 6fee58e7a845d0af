using System;
using System.Threading;

namespace EVTARIX.Misc {
  /// <summary>
  /// http://oreilly.com/windows/archive/generating-random-numbers.html
  /// </summary>
  public class AutoSeedRandom : Random {
    public AutoSeedRandom()
      : base(GenSeed()) {
    }
    public static int GenSeed(){
      long seed_long = 0;
      seed_long = 100000 * Thread.CurrentThread.GetHashCode();
      seed_long += Environment.TickCount;
      seed_long ^= DateTime.Now.Ticks;
      // Masking to the low 31 bits keeps the value within Int32 and non-negative, so
      // Convert.ToInt32 cannot overflow and Random gets a valid seed.
      return Convert.ToInt32(seed_long & 0x000000007fffffff);
    }
    // added a few "missing" methods that I don't like that Random doesn't have...
    public bool NextBoolean(){ return this.NextDouble() > 0.5;}
    public double NextDouble(double min_value, double max_value) {
      // NextDouble is below 1, so the result lies in [min_value, max_value), e.g. 2 + (5 - 2) *
      // 0.5 = 3.5.
      return min_value + (max_value - min_value) * this.NextDouble();}
  } // endclass AutoSeedRandom
} // endnamespace EVTARIX.Misc
