using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

namespace Talvitec.Tests
{
    public class ExploreTmp
    {
        [Fact]
        public void Explore()
        {
            var cmds = File.ReadAllLines("/tmp/w10/explore.txt");
            var log = new System.Text.StringBuilder();
            using (var phone = Phone.Start(Phone.NewData()))
            {
                foreach (var c0 in cmds)
                {
                    string c = c0;
                    if (c.Contains("$OTP"))
                    {
                        var sms = File.ReadLines(Environment.GetEnvironmentVariable("TALVITEC_BACKEND_LOG")).Last(l => l.Contains("is your OTP"));
                        c = c.Replace("$OTP", Regex.Match(sms, @"(\d{6}) is your OTP").Groups[1].Value);
                    }
                    log.Append("> " + c + "\n" + phone.Send(c) + "\n");
                }
            }
            File.WriteAllText("/tmp/w10/explore.out", log.ToString() + "\n===BACKEND\n" + File.ReadAllText(Environment.GetEnvironmentVariable("TALVITEC_BACKEND_LOG")));
        }
    }
}
