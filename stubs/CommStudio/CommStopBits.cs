// Stand-in for CommStopBits of the commercial serial library that 016 uses (it can't be had):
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
