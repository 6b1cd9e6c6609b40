/*
 * Builds a command from an XML string by reading the text of up to MAXNUM_PARAMS successive Param
 * elements in document order. FromXML is the only way to create one, and GetParam reads the stored
 * values back.
 */
using System;
using System.Xml;
using System.Xml.XPath;
using System.IO;

namespace Evvovik.SiucomPlus.ASP.SiVideo
{
	class PluginCommand
	{
    public const int MAXNUM_PARAMS = 3; 
		public int nNumParams;
		public String[] PARAM = new String[MAXNUM_PARAMS];

		private PluginCommand()
		{
      nNumParams = 0;
		}

    public String GetParam( int i )
    {
      // Out-of-range indexes give null; slots at or past nNumParams are also null because FromXML
      // never fills them.
      if( i<0 || i>=MAXNUM_PARAMS )
        return( null );
      
      return PARAM[i];
    }

		public static PluginCommand FromXML(string strXML)
		{
			StringReader stringReader = new StringReader(strXML);
			XmlTextReader xmlReader = new XmlTextReader(stringReader);

      xmlReader.WhitespaceHandling = WhitespaceHandling.None;
      xmlReader.XmlResolver = null;

      if( !xmlReader.ReadToFollowing("Param") ) 
        return null;

      int i = 0;
      PluginCommand cmd = new PluginCommand();

      // An empty <Param/> has no content to step into: it is read where it stands (as "").
      while (xmlReader.IsEmptyElement || xmlReader.Read())
      {
        string s =  xmlReader.ReadString();
        cmd.PARAM[i] = s;
        i++;

        // Any Param beyond the third is ignored.
        if( i>=MAXNUM_PARAMS )
        {
          break;
        }

        if( !xmlReader.ReadToFollowing("Param") )
        {
          break;
        }
      }
      xmlReader.Close();

		  cmd.nNumParams = i;

		  return cmd;
		}
	}
}
