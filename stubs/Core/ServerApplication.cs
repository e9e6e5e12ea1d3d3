// Stand-in for the Welririx platform (not the real platform): the server application, the signed-in
// user and the licence checks. The stand-in user is an administrator; no licence is ever held.
using System;
using System.Collections.Generic;
using System.Linq;
using Welririx.Core.Business;

namespace Welririx.Core
{
	public static class ServerApplication
	{
		public static IComponent NewComponent(string moniker, IComponent parent, object user) => ComponentRegistry.Create(moniker);
		public static IComponent NewComponent(string moniker, object user) => ComponentRegistry.Create(moniker);
		public static DateTime GetDateToday() => DateTime.Today;
		public static DateTime GetDateNow() => DateTime.Now;
		public static Configuration.EnumerationsConfig EnumerationsConfig { get; } = new Configuration.EnumerationsConfig();
	}

	/// <summary>Maps database values to .NET types.</summary>
	public class DBProvider
	{
		public int GetInt(object dbValue) => Converter.CastToInt(dbValue);
	}

	public class WelririxUserInfo
	{
		public static readonly WelririxUserInfo Current = new WelririxUserInfo();
		public DBProvider UsersDefaultProvider { get; } = new DBProvider();
	}
}
