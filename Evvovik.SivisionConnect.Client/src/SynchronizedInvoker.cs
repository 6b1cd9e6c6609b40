namespace Evvovik.SivisionConnect.Client
{
	/// <summary>
	/// Specifies a delegate for invoking a synchronized call to the WCF service.
	/// </summary>
	/// <typeparam name="TResult">The type of the t result.</typeparam>
	/// <typeparam name="TState">The type of the t state.</typeparam>
	/// <param name="state">The state.</param>
	/// <returns>TResult.</returns>
	public delegate TResult SynchronizedInvoker<out TResult, in TState>(TState state);
}
