/*
 * Three attributes that take a resource key and a resource type, pass the key to the base
 * attribute, and on read look that key up with a ResourceManager built from the type, falling back
 * to the key when no string is found. Display name and description override the property getter;
 * category overrides GetLocalizedString, which the base attribute calls when its Category is read.
 */
using System;
using System.Resources;
using System.ComponentModel;

namespace Evvovik.SivisionConnect.Management
{
	/// <summary>
	/// Localizable DisplayNameAttribute
	/// </summary>
	[AttributeUsage(AttributeTargets.Class | AttributeTargets.Method | AttributeTargets.Property | AttributeTargets.Event)]
	public class LocalizableDisplayNameAttribute : DisplayNameAttribute
	{
		private Type _resType = null;

		/// <summary>
		/// resId is both the lookup key and the fallback text; resType names the resource class to
		/// search.
		/// </summary>
		public LocalizableDisplayNameAttribute(string resId, Type resType)
			: base(resId)
		{
			_resType = resType;
		}

		/// <summary>
		/// Returns the display name for the property this tooltip is bound to.
		/// </summary>
		public override string DisplayName
		{
			get
			{
				// A new ResourceManager is built on every read, so nothing is cached here.
				ResourceManager manager = new ResourceManager(_resType);
				string result = manager.GetString(base.DisplayName);
				// GetString gives null for a missing key, so the raw key, e.g.
				// "ManagementServicePortDisplayName", is shown instead.
				if (result != null)
					return result;
				else
					return base.DisplayName;
			}
		}
	}

	/// <summary>
	/// Localizable DescriptionAttribute
	/// </summary>
	[AttributeUsage(AttributeTargets.All)]
	public class LocalizableDescriptionAttribute : DescriptionAttribute
	{
		private Type _resType = null;

		public LocalizableDescriptionAttribute(string resId, Type resType)
			: base(resId)
		{
			_resType = resType;
		}

		/// <summary>
		/// Returns the description for the property this tooltip is bound to.
		/// </summary>
		public override string Description
		{
			get
			{
				ResourceManager manager = new ResourceManager(_resType);
				string result = manager.GetString(base.Description);
				if (result != null)
					return result;
				else
					return base.Description;
			}
		}
	}

	/// <summary>
	/// Localizable CategoryAttribute
	/// </summary>
	[AttributeUsage(AttributeTargets.All)]
	public class LocalizableCategoryAttribute : CategoryAttribute
	{
		private Type _resType = null;

		public LocalizableCategoryAttribute(string resId, Type resType)
			: base(resId)
		{
			_resType = resType;
		}

		protected override string GetLocalizedString(string value)
		{
			ResourceManager manager = new ResourceManager(_resType);
			string str = manager.GetString(value);
			if (str != null)
				return str;
			// The base lookup covers the framework's standard category names.
			return base.GetLocalizedString(value);
		}
	}
}
