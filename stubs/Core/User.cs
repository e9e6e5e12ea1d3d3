// Stand-in for the Welririx platform (not the real platform): the signed-in user. It is an
// administrator; it holds no licence (the licence server stand-in always refuses).
namespace Welririx.Core
{
	public partial class WelririxUser
	{
		public static readonly WelririxUser Current = new WelririxUser();
		public string UserName => "admin";
		public WelririxUserInfo UserInfo => WelririxUserInfo.Current;
		public DBProvider UsersDefaultProvider => UserInfo.UsersDefaultProvider;
		public DBProvider GetProvider() => UsersDefaultProvider;
		public bool HasPurchasedServerLicense(string product) => false;
		public bool HasLicense(string product) => false;
	}
}
