using System;
using System.Threading;
using CommStudio.Connections;
using Evvovik.Diagnostics;

namespace Evvovik.IO.Ports
{
  public class SerialPort : IDisposable, IDataConsumer, IDataProducer
  {
    #region Logging

    /// <summary>
    /// Reference to the static logger object.
    /// </summary>
    private static IAppLog Log = AppLogManager.GetLogger(typeof(SerialPort));

    #endregion

    #region Construction and Disposal

    /// <summary>
    /// Initializes a new instance of the <see cref="SerialPort"/> class.
    /// </summary>
    /// <param name="portName">Name of the port.</param>
    /// <param name="baudRate">The baud rate.</param>
    /// <param name="parity">The parity.</param>
    /// <param name="dataBits">The data bits.</param>
    /// <param name="stopBits">The stop bits.</param>
    /// <param name="handShake">The hand shake.</param>
    /// <param name="rtsEnable">if set to <c>true</c> [RTS enable].</param>
    /// <param name="dtrEnable">if set to <c>true</c> [detr enable].</param>
    /// <param name="readTimeout">The read timeout.</param>
    /// <param name="writeTimeout">The write timeout.</param>
    public SerialPort(string portName, int baudRate, System.IO.Ports.Parity parity, int dataBits, System.IO.Ports.StopBits stopBits, System.IO.Ports.Handshake handShake, bool rtsEnable, bool dtrEnable, int readTimeout, int writeTimeout)
    {
      // StopBits.None is rejected because the mapping below has no None value. Any value other
      // than One or OnePointFive would otherwise become Two.
      if (stopBits == System.IO.Ports.StopBits.None)
        throw new ArgumentException("stopBits must not be StopBits.None", "stopBits");

      // The handshake is split into separate flags. RequestToSendXOnXOff sets both XON/XOFF and
      // CTS/RTS, and None sets neither. RS-485 and DSR/DTR flow control are always off.
      SerialOptions options = new SerialOptions(portName, baudRate, parity)
      {
        DataBits = dataBits, 
        EnableRts = rtsEnable,
        EnableDtr = dtrEnable,
        StopBits = (stopBits == System.IO.Ports.StopBits.One ? CommStopBits.One : (stopBits == System.IO.Ports.StopBits.OnePointFive ? CommStopBits.OnePointFive : CommStopBits.Two)),
        FlowControlXonXoff = (handShake == System.IO.Ports.Handshake.XOnXOff || handShake == System.IO.Ports.Handshake.RequestToSendXOnXOff),
        FlowControlCtsRts = (handShake == System.IO.Ports.Handshake.RequestToSend || handShake == System.IO.Ports.Handshake.RequestToSendXOnXOff),
        FlowControlRs485 = false,
        FlowControlDsrDtr = false 
      };

      this.Connection = new SerialConnection()
      {
        DataAvailableThreshold = 1,
        Options = options,
        ReadTimeOut = readTimeout,
        WriteTimeOut = writeTimeout
      };
      
      // This subscription is removed in Dispose before the connection is disposed, so no event
      // reaches a disposed port through this handler.
      this.Connection.DataAvailable += this.Connection_DataAvailable;
    }

    /// <summary>
    /// Finalizes an instance of the <see cref="SerialPort"/> class.
    /// </summary>
    ~SerialPort()
    {
      this.Dispose(false);
    }

    /// <summary>
    /// Gets a value indicating whether this instance is disposing.
    /// </summary>
    /// <value><c>true</c> if this instance is disposing; otherwise, <c>false</c>.</value>
    public bool IsDisposing
    {
      get;
      private set;
    }

    /// <summary>
    /// Gets a value indicating whether this instance is disposed.
    /// </summary>
    /// <value><c>true</c> if this instance is disposed; otherwise, <c>false</c>.</value>
    public bool IsDisposed
    {
      get;
      private set;
    }
    
    /// <summary>
    /// Performs application-defined tasks associated with freeing, releasing, or resetting unmanaged resources.
    /// </summary>
    public void Dispose()
    {
      // The finalizer is suppressed before disposing, so Dispose(false) never runs after an
      // explicit Dispose.
      GC.SuppressFinalize(this);
      this.Dispose(true);
    }

    /// <summary>
    /// Releases unmanaged and - optionally - managed resources.
    /// </summary>
    /// <param name="disposing"><c>true</c> to release both managed and unmanaged resources; <c>false</c> to release only unmanaged resources.</param>
    protected virtual void Dispose(bool disposing)
    {
      // The unlocked check is a fast exit. The locked re-check ensures only one caller sets
      // IsDisposing and goes on to release the connection.
      if (this.IsDisposed || this.IsDisposing)
        return;

      lock (this)
      {
        if (this.IsDisposed || this.IsDisposing)
          return;
        
        this.IsDisposing = true;
      }
      
      // The finally block clears Connection and marks the port disposed even if unsubscribing or
      // disposing throws. Later calls then see a null connection and return early.
      try
      {
        SerialConnection connection = this.Connection;
        if (!ReferenceEquals(connection, null))
        {
          connection.DataAvailable -= this.Connection_DataAvailable;
          connection.Dispose();
        }
      }
      catch (Exception ex)
      {
        Log.WriteEntry(this, AppLogEntryType.Warning, "Error disposing. Reason: " + ex);
      }
      finally 
      {
        this.Connection = null;
        this.IsDisposed = true;
        this.IsDisposing = false;
      }
    }

    #endregion

    /// <summary>
    /// Gets the name of the port.
    /// </summary>
    /// <value>The name of the port.</value>
    public string PortName
    {
      get 
      {
        SerialConnection connection = this.Connection;
        // After disposal Connection is null, so PortName returns null and ToString falls back to
        // the type name.
        SerialOptions? options = ReferenceEquals(connection, null) ? new Nullable<SerialOptions>() : connection.Options;
        return options.HasValue ? options.Value.PortName : null;
      }
    }

    /// <summary>
    /// Gets or sets the connection.
    /// </summary>
    /// <value>The connection.</value>
    protected internal SerialConnection Connection
    {
      get;
      private set;
    }

    /// <summary>
    /// Opens this instance.
    /// </summary>
    /// <exception cref="System.ObjectDisposedException">If the port is disposed or is disposing.</exception>
    /// <exception cref="System.InvalidOperationException">If the connection is not available or already open</exception>
    public void Open()
    {
      // Open is allowed only once per open state. A null or already open connection throws
      // InvalidOperationException.
      if (this.IsDisposed || this.IsDisposing)
        throw new ObjectDisposedException(this.ToString());
      
      SerialConnection connection = this.Connection;
      if (ReferenceEquals(connection, null) || connection.IsOpen)
        throw new InvalidOperationException();
      
      connection.Open();
    }

    #region Data Processing
    
    void IDataConsumer.HandleData(object sender, DataEventArgs e)
    {
      if (!ReferenceEquals(e, null))
        ((IDataConsumer)this).ProcessData(e.Data);
    }

    void IDataConsumer.ProcessData(byte[] data)
    {
      SerialConnection connection = this.Connection;
      // Outgoing data is dropped without error when the port is disposed, closed or given null. An
      // empty array is not filtered and is passed to Write.
      if (this.IsDisposed || ReferenceEquals(connection, null) || !connection.IsOpen || ReferenceEquals(data, null))
        return;
      
      Log.WriteEntry(this, AppLogEntryType.Debug, "TX " + data.ToString("X2", " "));
      connection.Write(data, 0, data.Length);
    }
    
    void Connection_DataAvailable(object sender, EventArgs e)
    {
      SerialConnection connection = sender as SerialConnection;
      // Events from any sender other than the current connection are ignored. This includes events
      // arriving after Dispose has cleared Connection.
      if (ReferenceEquals(connection, null) || !ReferenceEquals(this.Connection, sender) || !connection.IsOpen || this.IsDisposed || this.IsDisposing)
        return;

      try
      {
        // The buffer is sized to the byte count reported at this moment. Bytes arriving later are
        // left for a following event.
        byte[] data = new byte[connection.Available];
        connection.Read(data, 0, data.Length);
        
        Log.WriteEntry(this, AppLogEntryType.Debug, "RX " + data.ToString("X2", " "));
        this.OnData(new DataEventArgs(data));
      }
      catch (Exception ex)
      {
        Log.WriteEntry(this, AppLogEntryType.Error, "Error receiving data. Reason: " + ex);
      }
    }
    #endregion

    #region Events

    private DataEventHandler _Data;

    /// <summary>
    /// Occurs when [data].
    /// </summary>
    public event DataEventHandler Data
    {
      add
      {
        DataEventHandler oldHandler;
        DataEventHandler currentHandler = _Data;
        // The add and remove accessors use lock-free compare-and-swap loops. They retry whenever
        // another thread changed _Data between the read and the exchange.
        do
        {
          oldHandler = currentHandler;
          DataEventHandler newHandler = (DataEventHandler)Delegate.Combine(oldHandler, value);
          currentHandler = Interlocked.CompareExchange(ref _Data, newHandler, oldHandler);
        }
        while (!ReferenceEquals(currentHandler, oldHandler));
      }
      remove
      {
        DataEventHandler oldHandler;
        DataEventHandler currentHandler = _Data;
        do
        {
          oldHandler = currentHandler;
          DataEventHandler newHandler = (DataEventHandler)Delegate.Remove(oldHandler, value);
          currentHandler = Interlocked.CompareExchange(ref _Data, newHandler, oldHandler);
        }
        while (!ReferenceEquals(currentHandler, oldHandler));
      }
    }

    /// <summary>
    /// Called when [data].
    /// </summary>
    /// <param name="e">The <see cref="Evvovik.IO.Ports.DataEventArgs"/> instance containing the event data.</param>
    protected virtual void OnData(DataEventArgs e)
    {
      // The delegate is copied to a local, so a concurrent remove cannot null it between the check
      // and the call.
      DataEventHandler handler = _Data;
      if (!ReferenceEquals(handler, null))
        handler(this, e);
    }
    #endregion

    /// <summary>
    /// Returns a <see cref="System.String"/> that represents this instance.
    /// </summary>
    /// <returns>
    /// A <see cref="System.String"/> that represents this instance.
    /// </returns>
    public override string ToString()
    {
      // ToString also supplies the ObjectDisposedException message in Open.
      string name = this.PortName;
      if (String.IsNullOrEmpty(name))
        return base.ToString();
      
      return name;
    }
  }
}
