/*
 * Checks the user, group and right lookups of BoBenutzer, BoAdmin and AdministrationService
 * against the test database. Users() first deletes and then inserts its own users 9101 and 9102,
 * group 9101 and rights 9101 and 9102, so every test that calls it starts from the same rows. The
 * remaining tests read only what a fresh install holds, such as the user "Administrator" and the
 * group "Users". Ids cuts each returned list down to number 1 and numbers above 9100, so rows from
 * the installation or from other tests do not change the compared arrays.
 */
using System.Collections;
using System.Linq;
using Concevis.Data.Common;
using SOSTAT.Entities.Administration;
using SOSTAT.Entities.Model;
using SOSTAT.Services.Administration;
using SOSTAT.Services.Repository;
using Xunit;

namespace SOSTAT.Services.Tests
{
	// Users 9101/9102, group 9101 and rights 9101/9102 are this class's own (no call of the library creates them).
	public class AdministrationTests
	{
		static CDbObjectFactory Users()
		{
			var f = Db.Factory();
			// The deletes come first so that rows left by an earlier run are replaced. The setup
			// puts user 9101 in groups 1 and 9101 and user 9102 only in 9101. Right 9101 gets
			// texts in languages 1 and 2, while right 9102 has only a language-1 text and
			// b_nurjura = 1. Group 9101 gets rights 9101 and 1.
			Assert.True(CDbHelper.ExecuteNonQuery(f, "DELETE FROM benutzer WHERE benutzer_nr IN (9101, 9102); DELETE FROM benutzergruppe WHERE gruppen_nr = 9101; DELETE FROM recht WHERE recht_id IN (9101, 9102);"
				+ "INSERT INTO benutzer (benutzer_nr, benutzer_bez, pwd, nachname, vorname, tel, email) VALUES (9101, 'anna.test', 'geheim', 'Muster', 'Anna', '031 111', 'anna@example.org'), (9102, 'ben.test', NULL, 'Beispiel', NULL, NULL, NULL);"
				+ "INSERT INTO benutzergruppe (gruppen_nr, gruppen_bez) VALUES (9101, 'Revisoren');"
				+ "INSERT INTO benutzer_benutzergruppe (benutzer_nr, gruppen_nr) VALUES (9101, 1), (9101, 9101), (9102, 9101);"
				+ "INSERT INTO recht (recht_id, b_nurjura) VALUES (9101, 0), (9102, 1);"
				+ "INSERT INTO recht_bez (recht_id, sprache_id, bezeichnung) VALUES (9101, 1, 'Export'), (9101, 2, 'Exportation'), (9102, 1, 'Jura-Export');"
				+ "INSERT INTO recht_benutzergruppe (recht_id, gruppen_nr) VALUES (9101, 9101), (1, 9101)"));
			return f;
		}

		static int[] Ids(ArrayList list)
		{
			// Each entry is turned into its number by type; anything that is neither Benutzer nor
			// Benutzergruppe is cast to Recht, so any other type throws. For example, the group
			// numbers {1, 2, 9101} become {1, 9101}.
			return list.Cast<object>().Select(o => o is Benutzer b ? b.BenutzerNr : o is Benutzergruppe g ? g.GruppenNr : ((Recht)o).RechtId).Where(n => n == 1 || n > 9100).OrderBy(n => n).ToArray();
		}

		[Fact]
		public void LoginDataOfAUserAreLookedUp()
		{
			var f = Users();
			Assert.Equal(9101, BoBenutzer.GetBenutzerNr("anna.test", f));
			Assert.Equal("geheim", BoBenutzer.GetBenutzerPwd("anna.test", f));
			Benutzer b = BoBenutzer.GetBenutzer("anna.test", f);
			// GetBenutzer is expected to leave Pwd null even though GetBenutzerPwd returns
			// "geheim"; the password comes only from its own lookup.
			Assert.Equal(new[] { "anna.test", "Muster", "Anna", "031 111", "anna@example.org", null }, new[] { b.BenutzerBez, b.Nachname, b.Vorname, b.Tel, b.Email, b.Pwd });
			Assert.Equal("ben.test", BoBenutzer.GetBenutzerBez(9102, f));
			// User 9102's NULL first name comes back as an empty string, not null.
			Assert.Equal("", BoBenutzer.GetBenutzer("ben.test", f).Vorname);
			// The group setup of 9101 and 9102 differs only in 9101's membership of group 1, which
			// the test expects to make 9101 an administrator.
			Assert.True(BoBenutzer.IsAdmin(9101, f));
			Assert.False(BoBenutzer.IsAdmin(9102, f));
		}

		[Fact]
		public void AnUnknownUserHasNoLoginData()
		{
			var f = Db.Factory();
			// For a missing user, the number and the entity come back null and the texts come back
			// empty. The apostrophe in the name must not break the query.
			Assert.Null(BoBenutzer.GetBenutzerNr("nobody's", f));
			Assert.Equal("", BoBenutzer.GetBenutzerPwd("nobody's", f));
			Assert.Null(BoBenutzer.GetBenutzer("nobody's", f));
			Assert.Equal("", BoBenutzer.GetBenutzerBez(-5, f));
		}

		[Fact]
		public void AFreshInstallHasTheAdministratorInTheAdminGroupWithTheAdminRight()
		{
			var f = Db.Factory();
			var admin = new AdministrationService(f);
			// .Value throws if the install has no user named "Administrator".
			int nr = BoBenutzer.GetBenutzerNr("Administrator", f).Value;
			Assert.True(BoBenutzer.IsAdmin(nr, f));
			Assert.True(admin.IsAdminName(BoBenutzer.GetBenutzerBez(nr, f)));
			// Single requires the Administrator to be in exactly one group and to hold exactly one
			// right.
			Assert.True(admin.IsAdminGroupName(BoAdmin.GetGroupsByUser(nr, f).Cast<Benutzergruppe>().Single().GruppenBez));
			Assert.True(admin.IsAdminRightName(BoAdmin.GetUserPermissions(nr, f).Cast<Recht>().Single().Bezeichnung));
			Assert.True(BoAdmin.GroupNameExists("Users", f));
		}

		[Fact]
		public void AdministrationListsShowUsersGroupsAndRights()
		{
			var f = Users();
			Assert.Equal("geheim", BoAdmin.GetBenutzer(f).Cast<Benutzer>().Single(u => u.BenutzerNr == 9101).Pwd);
			Assert.Equal("Revisoren", BoAdmin.GetGroups(f).Cast<Benutzergruppe>().Single(g => g.GruppenNr == 9101).GruppenBez);
			Assert.Equal(new[] { 9101, 9102 }, Ids(BoAdmin.GetUsersByGroup(9101, f)));
			// Group 1 comes from the membership inserted in Users().
			Assert.Equal(new[] { 1, 9101 }, Ids(BoAdmin.GetGroupsByUser(9101, f)));
			// The second argument is the language; right 1 shows up because Users() gave it to
			// group 9101.
			Assert.Equal(new[] { 1, 9101 }, Ids(BoAdmin.GetRightsByGroup(9101, 1, f)));
			Assert.Equal(new[] { 1, 9101 }, Ids(BoAdmin.GetUserPermissions(9101, f)));
			// The group numbers are passed as one comma-separated text. User 9101 is in both
			// groups but appears once, so members are not repeated.
			Assert.Equal(new[] { 1, 9101, 9102 }, Ids(BoAdmin.GetUserInGroups("1, 9101", f)));
			Assert.True(BoAdmin.UserNameExists("ben.test", f));
			Assert.True(BoAdmin.GroupNameExists("Revisoren", f));
			// Only user names are searched, so the group name "Revisoren" is not found.
			Assert.False(BoAdmin.UserNameExists("Revisoren", f));
		}

		[Fact]
		public void RightsComeInTheAskedLanguageAndJuraOnlyRightsOnlyForJura()
		{
			var f = Users();
			// Language 2 gives the second text of right 9101.
			Assert.Equal("Exportation", BoAdmin.GetRightsByGroup(9101, 2, f).Cast<Recht>().Single(r => r.RechtId == 9101).Bezeichnung);
			Assert.Equal(new[] { 1, 9101 }, Ids(BoAdmin.GetRights(1, false, f)));
			// Right 9102 has b_nurjura = 1 and is listed only when the flag is true.
			Assert.Equal(new[] { 1, 9101, 9102 }, Ids(BoAdmin.GetRights(1, true, f)));
		}

		[Fact]
		public void ReservedNamesIgnoreCase()
		{
			var admin = new AdministrationService(Db.Factory());
			// The checks ignore case, and "Users" counts as reserved although it is not the admin
			// group name.
			Assert.True(admin.IsReservedGroupName("users"));
			Assert.True(admin.IsReservedGroupName("ADMINS"));
			Assert.False(admin.IsReservedGroupName("Revisoren"));
			Assert.True(admin.IsAdminName("administrator"));
			Assert.False(admin.IsAdminGroupName("Users"));
			// "Administrator" is the admin user name but not the admin right name.
			Assert.False(admin.IsAdminRightName("Administrator"));
		}

		[Fact]
		public void TheJuraDatabaseIsToldFromTheStandardOne()
		{
			Assert.Equal(SOSTATDatabaseType.Standard, AdministrationService.GetSostatDatabaseType(Db.Factory()));
			// The two factories differ only in their catalog, sostat versus sostat_ju.
			Assert.Equal(SOSTATDatabaseType.Jura, AdministrationService.GetSostatDatabaseType(Db.JuraFactory()));
		}

		[Fact]
		public void TheSchemaVersionIsRead()
		{
			string version = null;
			Assert.True(CDbHelper.ExecuteScalar(Db.Factory(), SqlStatements.GetDbVersion(), ref version));
			Assert.Equal("3.00.00", version);
		}
	}
}
