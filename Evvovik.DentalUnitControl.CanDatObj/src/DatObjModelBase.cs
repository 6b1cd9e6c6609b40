using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;

namespace Evvovik.DentalUnitControl.CanDatObj
{
	using Version = System.Version;
	/// <summary>
	/// 
	/// </summary>
	public abstract class DatObjModelBase : IDatObjModel, INotifyVersion
	{
		/// <summary>
		/// 
		/// </summary>
		/// <seealso cref="Tags"/>
		[SuppressMessage("Microsoft.Naming", "CA1709:IdentifiersShouldBeCasedCorrectly", MessageId = "Tags", Justification = "Not a property convention.")]
		[ThreadStatic]
		private static Stack<object> _Tags;

		/// <summary>
		/// 
		/// </summary>
		public DatObjModelBase()
		{
			// Collected once per instance at construction, so the array does not change
			// afterwards.
			AfterDatObjPropertyChanged = DatObjPropertyChangedAttribute.GetInvocationList(this).ToArray();
		}

		/// <summary>
		/// 
		/// </summary>
		public event PropertyChangedEventHandler PropertyChanged;

		/// <summary>
		/// 
		/// </summary>
		/// <param name="propertyName"></param>
		protected virtual void OnPropertyChanged(string propertyName)
		{
			// Copy to a local so that an unsubscribe between the check and the call cannot leave a
			// null delegate.
			var handler = PropertyChanged;
			if (handler != null)
				handler(this, new PropertyChangedEventArgs(propertyName));
		}

		/// <summary>
		/// 
		/// </summary>
		public abstract void Initialize(CancellationToken ct = default(CancellationToken));

		/// <summary>
		/// 
		/// </summary>
		/// <seealso cref="_Tags"/>
		public static Stack<object> Tags
		{
			// ThreadStatic fields are not initialised per thread, so each thread creates its own
			// stack lazily on first access.
			get { return _Tags ?? (_Tags = new Stack<object>()); }
		}

		/// <summary>
		/// 
		/// </summary>
		protected Delegate[] AfterDatObjPropertyChanged { get; private set; }

		/// <summary>
		/// 
		/// </summary>
		public event DatObjPropertyChangedEventHandler DatObjPropertyChanged;

		/// <summary>
		/// 
		/// </summary>
		/// <param name="e"></param>
		protected virtual void OnDatObjPropertyChanged(DatObjPropertyChangedEventArgs e)
		{
			// The finally block runs the attribute-collected delegates even if a subscriber or
			// PropertyChanged throws.
			try
			{
				var handler = DatObjPropertyChanged;
				if (handler != null)
					handler(this, e);

				// PropertyChanged carries the data object's Name and is raised only after the
				// DatObjPropertyChanged subscribers.
				OnPropertyChanged(e.Object.Name);
			}
			finally
			{
				// ReSharper disable CoVariantArrayConversion
				CanMessageHelper.Invoke(AfterDatObjPropertyChanged, new object[] { this, e });
				// ReSharper restore CoVariantArrayConversion
			}
		}

		/// <summary>
		/// 
		/// </summary>
		public event DatObjEventHandler DatObjEvent;

		/// <summary>
		/// 
		/// </summary>
		/// <param name="e"></param>
		protected virtual void BeforeOnDatObjEvent(DatObjEventArgs e)
		{
		}

		/// <summary>
		/// 
		/// </summary>
		/// <param name="e"></param>
		protected virtual void OnDatObjEvent(DatObjEventArgs e)
		{
			// The order is before hook, then subscribers, then after hook. There is no try/finally
			// here, so the after hook is skipped if a subscriber throws.
			BeforeOnDatObjEvent(e);

			var handler = DatObjEvent;
			if (handler != null)
				handler(this, e);

			AfterOnDatObjEvent(e);
		}

		/// <summary>
		/// 
		/// </summary>
		/// <param name="e"></param>
		protected virtual void AfterOnDatObjEvent(DatObjEventArgs e)
		{
		}

		IDatObj IDatObjModel.this[string propertyName]
		{
			get { return GetDatObjByPropertyName(propertyName); }
		}

		/// <summary>
		/// 
		/// </summary>
		/// <param name="propertyName"></param>
		/// <returns></returns>
		[SuppressMessage("Microsoft.Design", "CA1024:UsePropertiesWhereAppropriate")]
		protected virtual IDatObj GetDatObjByPropertyName(string propertyName)
		{
			// The base class resolves no name and returns null for every input; derived models
			// override this to map names.
			return null;
		}

		/// <summary>
		/// 
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		public void HandleDatObjMessage(object sender, DatObjMessageEventArgs e)
		{
			// The event-handler signature lets this method be subscribed directly to a message
			// event.
			ProcessDatObjMessage(e.Message);
		}

		/// <summary>
		/// 
		/// </summary>
		/// <param name="message"></param>
		public abstract void ProcessDatObjMessage(IDatObjMessage message);

		/// <summary>
		/// 
		/// </summary>
		public event EventHandler<VersionEventArgs> VersionChanged;

		/// <summary>
		/// 
		/// </summary>
		/// <param name="e"></param>
		protected virtual void OnVersionChanged(VersionEventArgs e)
		{
			var handler = VersionChanged;
			if (handler != null)
				handler(this, e);
		}

		/// <summary>
		/// 
		/// </summary>
		/// <exception cref="NotSupportedException">An attempt is made to set the value.</exception>
		[Category("INotifyVersion")]
		public virtual Version Version { get { return null; } set { throw new NotSupportedException(); } }

		/// <summary>
		/// 
		/// </summary>
		/// <exception cref="NotSupportedException">An attempt is made to set the value.</exception>
		[Category("INotifyVersion")]
		[ReadOnly(true)]
		public virtual UnitType? UnitType { get { return null; } set { throw new NotSupportedException(); } }
	}
}
