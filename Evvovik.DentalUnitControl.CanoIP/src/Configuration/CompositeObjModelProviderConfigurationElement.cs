/*
 * Holds the connection and model settings for a dental unit as one configuration element: the
 * unit's IP address and UDP port, flags for CanoIP and Pcan, and the name, initial model signature
 * and factory type. Every value lives in the base ConfigurationElement's indexer under its
 * attribute key, and the attributes also mark it for data-contract and XML serialization. Each
 * setter writes and raises PropertyChanged only when the new value differs. CopyTo pushes all
 * seven values through the target's setters, and Clone builds a fresh element and copies into it.
 */
using System;
using System.Configuration;
using System.ComponentModel;
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace Evvovik.DentalUnitControl.CanoIP.Configuration
{

    [Serializable]
    [DataContract]
    public class CompositeObjModelProviderConfigurationElement : ConfigurationElement, INotifyPropertyChanged, ICloneable
    {

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// The handler is read into a local first, so a handler removed on another thread between
        /// the null check and the call cannot cause a null invocation.
        /// </summary>
        protected virtual void OnPropertyChanged(string propertyName)
        {
            PropertyChangedEventHandler propertyChanged = PropertyChanged;
            if (propertyChanged != null)
            {
                propertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }



        /// <summary>
        /// This is the element's key and is required. The validator's pattern is not anchored, so
        /// any value with at least one letter, digit or underscore matches.
        /// </summary>
        [Category("Model")]
        [ConfigurationProperty("name", DefaultValue = "can_pc", IsKey=true, IsRequired=true)]
        [RegexStringValidator(@"\w+")]
        [DataMember, XmlAttribute("name"), DefaultValue("can_pc")]
        public string Name
        {
            get { return (string)this["name"]; }
            [EditorBrowsable(EditorBrowsableState.Never)]
            set
            {
                // Comparing first means assigning the current value again neither writes the store
                // nor raises a notification.
                if (value != Name)
                {
                    this["name"] = value;
                    OnPropertyChanged("Name");
                }
            }
        }




        /// <summary>
        /// Defaults to true when the attribute is absent, while AllowPcan below defaults to false.
        /// </summary>
        [Category("Dental Unit")]
        [DataMember, XmlAttribute("allowCanoIP"), ConfigurationProperty("allowCanoIP", DefaultValue=true), DefaultValue(true)]
        public bool AllowCanoIP
        {
            get { return (bool) this["allowCanoIP"]; }
            [EditorBrowsable(EditorBrowsableState.Never)]
            set
            {
                if (value != AllowCanoIP)
                {
                    this["allowCanoIP"] = value;
                    OnPropertyChanged("AllowCanoIP");
               }
            }
        }


        [Category("Dental Unit")]
        [DataMember, XmlAttribute("allowPcan"), ConfigurationProperty("allowPcan", DefaultValue=false), DefaultValue(false)]
        public bool AllowPcan
        {
            get { return (bool) this["allowPcan"]; }
            [EditorBrowsable(EditorBrowsableState.Never)]
            set
            {
                if (value != AllowPcan)
                {
                    this["allowPcan"] = value;
                    OnPropertyChanged("AllowPcan");
               }
            }
        }

        /// <summary>
        /// The address is kept and validated as text, defaulting to the loopback address.
        /// </summary>
        [Category("Dental Unit")]
        [IpAddressValidator]
        [DataMember, XmlAttribute("dentalUnitIpAddress"), ConfigurationProperty("dentalUnitIpAddress", DefaultValue="127.0.0.1", IsRequired=true), DefaultValue("127.0.0.1")]
        public string DentalUnitIpAddressString
        {
            get { return (string) this["dentalUnitIpAddress"]; }
            [EditorBrowsable(EditorBrowsableState.Never)]
            set
            {
                if (value != DentalUnitIpAddressString)
                {
                    this["dentalUnitIpAddress"] = value;
                    OnPropertyChanged("DentalUnitIpAddressString");
                }
            }
        }

        /// <summary>
        /// Defaults to 0 when absent, and the ushort type limits values to 0–65535.
        /// </summary>
        [Category("Dental Unit")]
        [DataMember, XmlAttribute("udpPort"), ConfigurationProperty("udpPort", DefaultValue=(ushort) 0), DefaultValue(0)]
        public ushort UdpPort
        {
            get { return (ushort) this["udpPort"]; }
            [EditorBrowsable(EditorBrowsableState.Never)]
            set
            {
                if (value != UdpPort)
                {
                    this["udpPort"] = value;
                    OnPropertyChanged("UdpPort");
                }
            }
        }

        [Category("Model")]
        [ConfigurationProperty("initialModelSignature", DefaultValue="can_pc@1.0")]
        [RegexStringValidator(@"(?<name>([a-z,A-Z]|_[a-z,A-Z])+)?(@(?<version>(\d+|.\d+){0,4})){0,1}\s*(?<asOf>(.*)){0,1}")]
        [DataMember, XmlAttribute("initialModelSignature"), DefaultValue("can_pc@1.0")]
        public string InitialModelSignature
        {
            get { return (string) this["initialModelSignature"]; }
            [EditorBrowsable(EditorBrowsableState.Never)]
            set
            {
                if (value != InitialModelSignature)
                {
                    this["initialModelSignature"] = value;
                    OnPropertyChanged("InitialModelSignature");
                }
            }
        }

        /// <summary>
        /// Has no validator, and it reads back null when the attribute is not set.
        /// </summary>
        [Category("Model")]
        [ConfigurationProperty("initialFactoryType", DefaultValue=null)]
        [DataMember, XmlAttribute("initialFactoryType")]
        public string InitialFactoryTypeName
        {
            get { return (string) this["initialFactoryType"]; }
            [EditorBrowsable(EditorBrowsableState.Never)]
            set
            {
                if (value != InitialFactoryTypeName)
                {
                    this["initialFactoryType"] = value;
                    OnPropertyChanged("InitialFactoryTypeName");
                }
            }
        }


        public override string ToString()
        {
            // Labels match the attribute keys except the factory type, which is printed as
            // factoryType.
            return string.Format("name='{0}' allowCanoIP={1} allowPcan={2} dentalUnitIpAddress='{3}' udpPort={4} initialModelSignature='{5}' factoryType='{6}'",
                Name, AllowCanoIP, AllowPcan, DentalUnitIpAddressString, UdpPort, InitialModelSignature, InitialFactoryTypeName);
        }

        /// <summary>
        /// The values go through the target's setters, so the target raises PropertyChanged once
        /// for each value that differs from its own and stays silent for equal ones.
        /// </summary>
        public void CopyTo(CompositeObjModelProviderConfigurationElement other)
        {
            if (other == null) { throw new ArgumentNullException("other"); }
            other.Name = Name;
            other.AllowCanoIP = AllowCanoIP;
            other.AllowPcan = AllowPcan;
            other.DentalUnitIpAddressString = DentalUnitIpAddressString;
            other.UdpPort = UdpPort;
            other.InitialModelSignature = InitialModelSignature;
            other.InitialFactoryTypeName = InitialFactoryTypeName;
        }

        /// <summary>
        /// The explicit interface member forwards to the typed Clone so callers holding the class
        /// type get no cast.
        /// </summary>
        object ICloneable.Clone()
        {
            return Clone();
        }

        public CompositeObjModelProviderConfigurationElement Clone()
        {
            // The new element starts at its attribute defaults, and CopyTo then overwrites all
            // seven values, so the clone matches this instance.
            CompositeObjModelProviderConfigurationElement clone = new CompositeObjModelProviderConfigurationElement();
            CopyTo(clone);
            return clone;
        }


    }

}
