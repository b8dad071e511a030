namespace MelbeBex.Common
{
  internal class HighPerformaceTimer
  {

    private long startTime;
    private long stopTime;
    private long freq;

    [System.Runtime.InteropServices.DllImport("Kernel32.dll")]
    private static extern bool QueryPerformanceCounter(out long lpPerformanceCount);

    [System.Runtime.InteropServices.DllImport("Kernel32.dll")]
    private static extern bool QueryPerformanceFrequency(out long lpFrequency);

    private string description = string.Empty;

    public HighPerformaceTimer()
    {
      startTime = 0;
      stopTime = 0;
      freq = 0;

      // Retrieve the frequency of the high performance counter. The
      // frequency for CPU will depends upon the specification of each machine.

      //This is the frequency of the timer, fixed when Windows is started, 
      //so it only needs to be queried 
      //once. It is expressed as counts per second. So, a frequency of 
      //1,193,182 would indicate the the timer is counting at a rate of 
      //1.193182 MHz
      if (!QueryPerformanceFrequency(out freq))
      {
        // An instance is only created after a successful frequency query, so Duration starts with
        // a nonzero divisor.
        throw new System.ComponentModel.Win32Exception(); // Timer not supported.
      }
    }
    public HighPerformaceTimer(string description) :
      this() { this.description = description; }

    public long Start()
    {
      QueryPerformanceCounter(out startTime);
      return startTime;
    }
    public long Stop()
    {
      QueryPerformanceCounter(out stopTime);
      return stopTime;
    }

    // Returns the duration of the timer (in seconds)
    public double Duration
    {
      get
      {
        // Elapsed ticks divided by ticks per second; for example, 2,386,364 ticks at 1,193,182 per
        // second gives 2.0 seconds. Both stamps should come from Start and Stop on this instance.
        return (double)(stopTime - startTime) / (double)freq;
      }
    }
    public double DurationInMilliseconds    //miliseconds
    {
      get
      {
        return Duration * 1000; //miliseconds
      }
    }

    public double DurationInMicroSeconds  //microseconds
    {
      get
      {
        return DurationInMilliseconds * 1000;
      }
    }

    public long Frequency
    {
      get
      {
        // Re-querying overwrites the value Duration divides by.
        QueryPerformanceFrequency(out freq);
        return freq;
      }
    }
  }
}
