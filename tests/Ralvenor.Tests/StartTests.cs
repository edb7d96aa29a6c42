/*
 * Exercises the start-up checks on their own. ValidateLicense.CheckLocal judges a licence record
 * given as an expiry, two check dates, a channel number and a hash from LicenseGuard.GenerateHash.
 * CheckLocalRecord reads the same fields from a license.txt file and writes it back.
 * MenuService.GetCurrentUser reads conf.txt. The tests that need files create them in the working
 * folder and delete them in finally blocks, so a failing assertion leaves no file behind.
 */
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
        /// <summary>
        /// The tests share one validator but build every date from DateTime.Now, so the results
        /// don't depend on when the suite runs.
        /// </summary>
        readonly ValidateLicense _license = new ValidateLicense();

        [Fact]
        public void ValidLicenceRecordPasses()
        {
            DateTime exp = DateTime.Now.AddDays(30), seen = DateTime.Now.AddHours(-1);
            // The passing case has an expiry 30 days ahead, both check dates one hour back, and a
            // hash over that expiry, that date and channel 7.
            var (valid, message) = _license.CheckLocal(exp, seen, seen, 7, LicenseGuard.GenerateHash(exp, seen, 7));
            Assert.True(valid, message);
            Assert.StartsWith("Licencia válida", message);
        }

        [Fact]
        public void ValidRecordIsRewrittenWithTheLatestDateSeen()
        {
            const string format = "yyyyMMddHHmmss";
            // Both dates in the record are 60 days back, so a rewrite of the latest date shows up
            // as a move to today.
            DateTime exp = DateTime.Now.AddDays(30), first = DateTime.Now.AddDays(-60);
            // The record layout is expiry;first date;latest date;channel;hash, with each date
            // written as yyyyMMddHHmmss.
            File.WriteAllText("license.txt", string.Join(";", exp.ToString(format), first.ToString(format), first.ToString(format), 7,
                LicenseGuard.GenerateHash(exp, first, 7)));
            try
            {
                Assert.True(_license.CheckLocalRecord("license.txt").Item1);
                // Reading the file back shows that the check rewrote field 2, the latest date
                // seen, with the current time.
                string[] record = File.ReadAllText("license.txt").Split(';');
                DateTime seen = DateTime.ParseExact(record[2], format, null);
                Assert.Equal(DateTime.Today, seen.Date);
                // The clock set back 40 days, after the record's first date but before today, is refused.
                var (valid, message) = LicenseGuard.ValidateIntegrity(DateTime.Now.AddDays(-40), DateTime.ParseExact(record[0], format, null),
                    DateTime.ParseExact(record[1], format, null), seen, 7, record[4]);
                Assert.False(valid);
                Assert.StartsWith("Reloj retrocedido", message);
            }
            finally
            {
                File.Delete("license.txt");
            }
        }

        [Fact]
        public void ExpiredTamperedAndClockBackRecordsFail()
        {
            DateTime seen = DateTime.Now.AddDays(-2);
            DateTime expired = DateTime.Now.AddDays(-1);
            // The expiry is one day back and the hash matches, so expiry is the only rule this
            // record breaks.
            var (valid, message) = _license.CheckLocal(expired, seen, seen, 7, LicenseGuard.GenerateHash(expired, seen, 7));
            Assert.False(valid);
            Assert.StartsWith("Licencia expirada", message);

            DateTime exp = DateTime.Now.AddDays(30);
            // A record whose expiry was pushed forward no longer matches its hash, nor one moved to another channel.
            string hash = LicenseGuard.GenerateHash(exp, seen, 7);
            // Only the expiry, or below only the channel, differs from what the hash was made
            // over, so integrity is the only reason left to refuse.
            Assert.Equal("Integridad de licencia comprometida.", _license.CheckLocal(exp.AddYears(1), seen, seen, 7, hash).Item2);
            Assert.Equal("Integridad de licencia comprometida.", _license.CheckLocal(exp, seen, seen, 8, hash).Item2);

            // The clock is behind the latest date seen (more than the 5 minutes allowed).
            DateTime future = DateTime.Now.AddHours(2);
            (valid, message) = _license.CheckLocal(exp, seen, future, 7, LicenseGuard.GenerateHash(exp, future, 7));
            Assert.False(valid);
            Assert.StartsWith("Reloj retrocedido", message);
            // With the first date two hours after the latest, the check gives the
            // inconsistent-date message instead of the clock message.
            Assert.Equal("Fecha de verificación inconsistente.", _license.CheckLocal(exp, future, seen, 7, hash).Item2);
        }

        [Fact]
        public void CurrentUserIsTheWholeTextOfConfTxt()
        {
            // MenuService gets null as its third dependency, and reading the current user works
            // without it.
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
            // After conf.txt is deleted, the current user comes back as an empty string and no
            // exception is thrown.
            Assert.Equal("", menus.GetCurrentUser());
        }
    }
}
