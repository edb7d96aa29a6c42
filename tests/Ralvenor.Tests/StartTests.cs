using System;
using System.IO;
using Ralvenor.Helpers;
using Ralvenor.Infrastructure.Interfaces.Impl;
using Xunit;

namespace Ralvenor.Tests
{
    /// <summary>The start: the local licence record check and the current user from conf.txt.</summary>
    public class StartTests
    {
        readonly ValidateLicense _license = new ValidateLicense();

        [Fact]
        public void ValidLicenceRecordPasses()
        {
            DateTime exp = DateTime.Now.AddDays(30), seen = DateTime.Now.AddHours(-1);
            var (valid, message) = _license.CheckLocal(exp, seen, seen, 7, LicenseGuard.GenerateHash(exp, seen, 7));
            Assert.True(valid, message);
            Assert.StartsWith("Licencia válida", message);
        }

        [Fact]
        public void RecordWrittenAtStartPassesItsOwnCheck()
        {
            DateTime exp = DateTime.Now.AddDays(10);
            var (now, hash) = _license.InitLicenseGuard(exp, 3);
            Assert.True(_license.CheckLocal(exp, now, now, 3, hash).Item1);
        }

        [Fact]
        public void ExpiredTamperedAndClockBackRecordsFail()
        {
            DateTime seen = DateTime.Now.AddDays(-2);
            DateTime expired = DateTime.Now.AddDays(-1);
            var (valid, message) = _license.CheckLocal(expired, seen, seen, 7, LicenseGuard.GenerateHash(expired, seen, 7));
            Assert.False(valid);
            Assert.StartsWith("Licencia expirada", message);

            DateTime exp = DateTime.Now.AddDays(30);
            // A record whose expiry was pushed forward no longer matches its hash, nor one moved to another channel.
            string hash = LicenseGuard.GenerateHash(exp, seen, 7);
            Assert.Equal("Integridad de licencia comprometida.", _license.CheckLocal(exp.AddYears(1), seen, seen, 7, hash).Item2);
            Assert.Equal("Integridad de licencia comprometida.", _license.CheckLocal(exp, seen, seen, 8, hash).Item2);

            // The clock is behind the latest date seen (more than the 5 minutes allowed).
            DateTime future = DateTime.Now.AddHours(2);
            (valid, message) = _license.CheckLocal(exp, seen, future, 7, LicenseGuard.GenerateHash(exp, future, 7));
            Assert.False(valid);
            Assert.StartsWith("Reloj retrocedido", message);
            Assert.Equal("Fecha de verificación inconsistente.", _license.CheckLocal(exp, future, seen, 7, hash).Item2);
        }

        [Fact]
        public void CurrentUserIsTheWholeTextOfConfTxt()
        {
            var menus = new MenuService(new FileReader(), new DatabaseOperations(), null);
            File.WriteAllText("conf.txt", "SUPERVISOR");
            try
            {
                Assert.Equal("SUPERVISOR", menus.GetCurrentUser());
            }
            finally
            {
                File.Delete("conf.txt");
            }
            Assert.Equal("", menus.GetCurrentUser());
        }
    }
}
