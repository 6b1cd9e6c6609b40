/*
 * Tests how PluginCommand.FromXML reads the Param elements of a command. At most three are kept,
 * an empty or self-closed Param keeps its slot as an empty string, unused slots stay null, and XML
 * with no Param gives no command at all.
 */
using Evvovik.SiucomPlus.ASP.SiVideo;
using Xunit;

namespace Evvovik.Tests.SiVideo
{
	public class PluginCommandTests
	{
		[Fact]
		public void FromXML_ReadsUpToThreeParams_EmptyParamStaysEmpty()
		{
			PluginCommand cmd = PluginCommand.FromXML(
				"<Command><Param>CAMERA ON</Param><Param></Param><Param>dev-1</Param><Param>extra</Param></Command>");

			// The fourth Param, extra, is dropped, so the count stops at three and GetParam(3) is
			// null.
			Assert.Equal(3, cmd.nNumParams);
			Assert.Equal(new[] { "CAMERA ON", "", "dev-1" }, cmd.PARAM);
			Assert.Null(cmd.GetParam(3));
		}

		[Fact]
		public void FromXML_SelfClosedEmptyParam_KeepsTheNextParamInItsSlot()
		{
			PluginCommand cmd = PluginCommand.FromXML("<Command><Param>CAMERA ON</Param><Param/><Param>dev-1</Param></Command>");

			Assert.Equal(new[] { "CAMERA ON", "", "dev-1" }, cmd.PARAM);
		}

		[Fact]
		public void FromXML_OneParam_LeavesTheOtherSlotsNull()
		{
			PluginCommand cmd = PluginCommand.FromXML("<Command><Param>FS PEDAL</Param></Command>");

			Assert.Equal(1, cmd.nNumParams);
			Assert.Equal("FS PEDAL", cmd.GetParam(0));
			Assert.Null(cmd.GetParam(2));
		}

		[Fact]
		public void FromXML_NoParam_GivesNull()
		{
			Assert.Null(PluginCommand.FromXML("<Command><Name>CAMERA ON</Name></Command>"));
		}
	}
}
