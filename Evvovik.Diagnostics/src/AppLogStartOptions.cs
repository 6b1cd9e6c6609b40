/*
 * Carries the company name, product name and entry level that IAppLogManager.StartLogging uses.
 * The parameterless form reads company and product from the entry assembly's attributes and
 * defaults the level to Info; the other form takes all three explicitly.
 */
namespace Evvovik.Diagnostics
{
    using System;
    using System.Diagnostics.CodeAnalysis;
    using System.Reflection;

    [SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity", Justification = "Reviewed.")]
    public class AppLogStartOptions
    {
        public AppLogStartOptions()
        {
            // The entry assembly can be null, for instance when the process is not started from a
            // managed executable; empty attribute arrays then lead to the fallback names.
            Assembly assembly = Assembly.GetEntryAssembly();
            AssemblyCompanyAttribute[] asmCompanyAttributeList = assembly == null ? new AssemblyCompanyAttribute[0] : (AssemblyCompanyAttribute[])Assembly.GetEntryAssembly().GetCustomAttributes(typeof(AssemblyCompanyAttribute), true);
            this.CompanyName = asmCompanyAttributeList.Length > 0 ? asmCompanyAttributeList[0].Company : "Example Company";
            AssemblyProductAttribute[] asmProductAttributeList = assembly == null ? new AssemblyProductAttribute[0] : (AssemblyProductAttribute[])Assembly.GetEntryAssembly().GetCustomAttributes(typeof(AssemblyProductAttribute), true);
            this.ProductName = asmProductAttributeList.Length > 0 ? asmProductAttributeList[0].Product : "Unnamed";
            this.EntryLevel = AppLogEntryLevel.Info;
        }

        public AppLogStartOptions(string companyName, string productName, AppLogEntryLevel entryLevel)
        {
            if (companyName == null)
            {
                throw new ArgumentNullException("companyName");
            }

            // Whitespace-only names are rejected, and valid names are stored trimmed, so " Tools "
            // becomes "Tools"; SimpleAppLogManager uses both names as folder names.
            if (companyName.Trim() == string.Empty)
            {
                throw new ArgumentOutOfRangeException("companyName");
            }

            if (productName == null)
            {
                throw new ArgumentNullException("productName");
            }

            if (productName.Trim() == string.Empty)
            {
                throw new ArgumentOutOfRangeException("productName");
            }

            this.CompanyName = companyName.Trim();
            this.ProductName = productName.Trim();
            // The level is stored unchecked. SimpleAppLogManager compares it numerically, so Off
            // (0) disables every entry type.
            this.EntryLevel = entryLevel;
        }

        public string CompanyName { get; private set; }

        public string ProductName { get; private set; }

        public AppLogEntryLevel EntryLevel { get; private set; }

        public object Tag { get; set; }
    }
}
