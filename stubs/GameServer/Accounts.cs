// Stand-in for the game's server: the account packets (name check, sign-up, sign-in with e-mail,
// sign-out, e-mail and password changes), answered from the accounts it holds.
using System;
using System.Linq;

namespace GameServer
{
    public sealed partial class StandInServer
    {
        // What the name check answers for a refused name: keys of MenuTextTable, the text the client shows.
        public const string NameTaken = "USERNAME_TAKEN";
        public const string NameEmpty = "USERNAME_EMPTY";
        // SignUpCallback's texts (Login_Menu_Interface.DUP_USERNAME_ERR_MSG, DUP_EMAIL_ERR_MSG).
        public const string DuplicateName = "Duplicate username";
        public const string DuplicateEmail = "Duplicate email";
        public const string WrongPassword = "Wrong password";

        void RegisterAccounts()
        {
            // "" when the name is free.
            this.Handlers[PacketKind.CheckUsername] = (c, text) =>
                c.Send(PacketKind.CheckUsername, text == "" ? NameEmpty : this.Named(text) != null ? NameTaken : "");
            // name&password&email&skin&picture&optIn; "" when made.
            this.Handlers[PacketKind.SignUp] = (c, text) =>
            {
                string[] f = Fields(text);
                string refusal = this.Named(f[0]) != null ? DuplicateName : this.WithEmail(f[2]) != null ? DuplicateEmail : "";
                if (refusal == "")
                {
                    Account account = this.AddAccount(f[0], f[2], f[1], Guid.NewGuid().ToString("N"));
                    account.LightSkin = f[3] == "1";
                    account.Icon = f[4];
                    account.OptIn = f[5] == "1";
                }
                c.Send(PacketKind.SignUp, refusal);
            };
            // email&password; the client reads every sign-in reply under SignIn.
            this.Handlers[PacketKind.SignInWithEmail] = (c, text) =>
            {
                string[] f = Fields(text);
                Account account = this.WithEmail(f[0]);
                c.Send(PacketKind.SignIn, account == null ? "" : this.SignIn(c, Uri.EscapeDataString(account.Username) + "&" + Uri.EscapeDataString(f[1])));
            };
            this.Handlers[PacketKind.Logout] = (c, text) => c.Account = null;
            // password&new, "" when changed.
            this.Handlers[PacketKind.UpdateEmail] = (c, text) =>
            {
                string[] f = Fields(text);
                string refusal = c.Account == null || c.Account.Password != f[0] ? WrongPassword : this.WithEmail(f[1]) != null ? DuplicateEmail : "";
                if (refusal == "") c.Account.Email = f[1];
                c.Send(PacketKind.UpdateEmail, refusal);
            };
            this.Handlers[PacketKind.UpdatePassword] = (c, text) =>
            {
                string[] f = Fields(text);
                string refusal = c.Account == null || c.Account.Password != f[0] ? WrongPassword : "";
                if (refusal == "") c.Account.Password = f[1];
                c.Send(PacketKind.UpdatePassword, refusal);
            };
        }

        static string[] Fields(string text) => text.Split('&').Select(Uri.UnescapeDataString).ToArray();

        Account Named(string name) => this.Accounts.FirstOrDefault(a => a.Username == name);

        public Account WithEmail(string email) => this.Accounts.FirstOrDefault(a => string.Equals(a.Email, email, StringComparison.OrdinalIgnoreCase));
    }
}
