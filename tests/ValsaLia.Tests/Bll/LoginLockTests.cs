using System;
using ValsaLia.BLL;
using ValsaLia.Common;
using ValsaLia.Utils;
using Xunit;

namespace ValsaLia.Tests.Bll
{
    // Member login (LoginBaseBLL through MemberLoginBLL) and MemberLockBLL's lock-out, with the site's
    // System.config (loginProtect ip, 5 errors, 30 minutes) and MemberLogin.config.
    [Collection("bll")]
    public class LoginLockTests : BllTest
    {
        private static readonly int LockTimes = SystemConfig.Get().LoginLockErrorTimes;
        private readonly MemberLockBLL _Lock;

        public LoginLockTests(BllFixture fixture) : base(fixture)
        {
            _Lock = new MemberLockBLL(Db);
        }

        private void RecordErrors(string account, int times)
        {
            for (var i = 0; i < times; i++) _Lock.RecordErrorTimes(account, FromEnum.Member, "test");
        }

        [Fact]
        public void Account_is_locked_when_its_wrong_attempts_reach_LoginLockErrorTimes()
        {
            var account = Unique("lock");
            RecordErrors(account, LockTimes - 1);
            Assert.False(_Lock.HasLock(account, FromEnum.Member));
            RecordErrors(account, 1);
            Assert.True(_Lock.HasLock(account, FromEnum.Member));
        }

        [Fact]
        public void RemoveLockLog_unlocks_and_starts_the_count_again()
        {
            var account = Unique("unlock");
            RecordErrors(account, LockTimes);
            _Lock.RemoveLockLog(account);
            Assert.False(_Lock.HasLock(account, FromEnum.Member));
            RecordErrors(account, 1);
            Assert.False(_Lock.HasLock(account, FromEnum.Member));
        }

        [Fact]
        public void A_lock_ends_at_its_expire_date_and_errors_older_than_a_day_do_not_count()
        {
            var account = Unique("old");
            Insert("pa_member_lock", "username", account, "expireDate", DateTime.Now.AddMinutes(-1));
            Assert.False(_Lock.HasLock(account, FromEnum.Member));
            for (var i = 1; i < LockTimes; i++) Insert("pa_member_login_error_log", "username", account, "thedate", DateTime.Now.AddDays(-2));
            RecordErrors(account, 1);
            Assert.False(_Lock.HasLock(account, FromEnum.Member));
        }

        [Theory]
        [InlineData(1, 1, "success")]
        [InlineData(-1, 0, "对不起，当前账号已被禁用！")]
        [InlineData(0, 0, "当前账号正在审核中，请稍后再试！")]
        [InlineData(-2, 0, "对不起，当前账号已被停用！")]
        public void ValidateMemberState_refuses_disabled_pending_and_stopped_accounts(int memberState, int state, string msg)
        {
            var tips = LoginBaseBLL.ValidateMemberState(memberState);
            Assert.Equal(new object[] { state, msg }, new object[] { tips.State, tips.Msg });
        }

        // The member is disabled: a login that finds the account stops at the state check, so the
        // message tells a matched account from a refused one without signing anybody in.
        private TipsInfo Login(string password, string email = "", int emailState = 0)
        {
            var account = Unique("m");
            Insert("pa_member", "username", account, "password", EncryptHelper.MD5("secret123"), "email", email, "emailState", emailState, "memberGroupId", 1, "state", -1);
            var context = new MvcControllerContext(Db);
            context.Data["account"] = email == "" ? account : email;
            context.Data["password"] = password;
            return new MemberLoginBLL(Db).Login(context);
        }

        [Fact]
        public void Account_and_password_must_match_a_member_and_a_mismatch_is_an_error_to_count()
        {
            var tips = Login("wrong1234");
            Assert.Equal(new object[] { 0, "对不起，账号或密码输入错误！", "error" }, new object[] { tips.State, tips.Msg, tips.Description });
            Assert.Equal("对不起，当前账号已被禁用！", Login("secret123").Msg);
        }

        // Admin login (AdminLoginBLL) checks the client address, 127.0.0.1 outside a request, against
        // System.config's adminIPLimit first: each |-parted entry is a pattern for the whole address.
        [Fact]
        public void Admin_login_IP_allow_list_must_match_the_whole_address()
        {
            var config = SystemConfig.Get();
            var limit = config.AdminIPLimit;
            try
            {
                config.AdminIPLimit = "27.0.0.1|127.0.0.10";
                Assert.Equal("对不起，您的Ip地址被禁止访问！", AdminLogin().Msg);
                config.AdminIPLimit = "10.0.0.1|127.0.0.*";
                Assert.NotEqual("对不起，您的Ip地址被禁止访问！", AdminLogin().Msg);
            }
            finally
            {
                config.AdminIPLimit = limit;
            }
        }

        private TipsInfo AdminLogin()
        {
            var context = new MvcControllerContext(Db);
            context.Data["account"] = Unique("a");
            context.Data["password"] = "wrong1234";
            return new AdminLoginBLL(Db).Login(context);
        }

        [Fact]
        public void Email_logs_in_only_once_verified()
        {
            Assert.Equal("对不起，账号或密码输入错误！", Login("secret123", Unique("e") + "@example.com").Msg);
            Assert.Equal("对不起，当前账号已被禁用！", Login("secret123", Unique("e") + "@example.com", 1).Msg);
        }
    }
}
