// Stand-in for CommStudio's CommStopBits (part of a commercial serial library that can't be had):
// the values that Evvovik.IO.Ports.SerialPort maps System.IO.Ports.StopBits to.
namespace CommStudio.Connections
{
    public enum CommStopBits
    {
        One,
        OnePointFive,
        Two
    }
}
