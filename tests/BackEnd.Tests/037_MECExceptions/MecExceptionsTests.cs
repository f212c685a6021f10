using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using MEC.Exceptions;
using Xunit;

namespace BackEnd.Tests.MecExceptions
{
	public class MecExceptionsTests
	{
		static T RoundTrip<T>(T ex)
		{
			var f = new BinaryFormatter();
			using (var ms = new MemoryStream())
			{
				f.Serialize(ms, ex);
				ms.Position = 0;
				return (T)f.Deserialize(ms);
			}
		}

		static string LocalizedId(System.Exception ex)
		{
			var info = new SerializationInfo(ex.GetType(), new FormatterConverter());
			ex.GetObjectData(info, new StreamingContext());
			return info.GetString("strLocalizedID");
		}

		// A licensing error thrown by a remoted component crosses the remoting boundary by
		// serialization and must still carry its string ID and event log ID.
		[Fact]
		public void LicensingErrorKeepsItsIdsAcrossSerialization()
		{
			var ex = RoundTrip(new LicException(LicErrors.FailedToCreateRegCount));

			Assert.Equal(9902, ex.GetMessageEventLogID());
			Assert.Equal("ERROR.Licensing.FailedToCreateRegCount", LocalizedId(ex));
			Assert.Equal("FailedToCreateRegCount", ex.GetLocalizedMessage());
		}

		[Fact]
		public void EachFamilyUsesItsOwnPrefixAndCode()
		{
			var cassini = new CassiniException(CassiniErrors.START_ERROR, new IOException("port"));
			var remoting = new RemotingPluginException();

			Assert.Equal("ERROR.Cassini.START_ERROR", LocalizedId(cassini));
			Assert.Equal((int)CassiniErrors.START_ERROR, cassini.GetMessageEventLogID());
			Assert.IsType<IOException>(cassini.InnerException);
			Assert.Equal("ERROR.Remoting.Unknown", LocalizedId(remoting));
			Assert.Equal(4101, remoting.GetMessageEventLogID());
		}
	}
}
