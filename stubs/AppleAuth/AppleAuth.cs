// Stand-in for the Sign in with Apple Unity plugin (namespaces AppleAuth, AppleAuth.Enums, AppleAuth.Extensions,
// AppleAuth.Interfaces, AppleAuth.Native). Not supported here: AppleAuthManager.IsCurrentPlatformSupported is false;
// a manager made anyway answers every request with an error callback, run on its next Update() as the native
// plugin's callbacks are.
using System;
using System.Collections.Generic;
using AppleAuth.Enums;
using AppleAuth.Interfaces;

namespace AppleAuth.Enums
{
    [Flags]
    public enum LoginOptions { None = 0, IncludeFullName = 1 << 0, IncludeEmail = 1 << 1 }

    public enum CredentialState { Revoked = 0, Authorized = 1, NotFound = 2, Transferred = 3 }

    public enum AuthorizationErrorCode { Unknown = 1000, Canceled = 1001, InvalidResponse = 1002, NotHandled = 1003, Failed = 1004 }
}

namespace AppleAuth.Interfaces
{
    /// <summary>
    /// The plugin's error interface also exposes Domain, LocalizedDescription and further localized
    /// fields. Here only Code can be read through the interface.
    /// </summary>
    public interface IAppleError
    {
        int Code { get; }
    }

    public interface ICredential { string User { get; } }

    /// <summary>
    /// This interface is empty here. The plugin's credential carries the identity token,
    /// authorization code, full name and e-mail, so none of them can be read from it.
    /// </summary>
    public interface IAppleIDCredential : ICredential
    {
    }

    public interface IPayloadDeserializer { }

    public interface IAppleAuthManager
    {
        void QuickLogin(AppleAuthQuickLoginArgs quickLoginArgs, Action<ICredential> successCallback, Action<IAppleError> errorCallback);
        void LoginWithAppleId(AppleAuthLoginArgs loginArgs, Action<ICredential> successCallback, Action<IAppleError> errorCallback);
        void GetCredentialState(string userId, Action<CredentialState> successCallback, Action<IAppleError> errorCallback);
        void SetCredentialsRevokedCallback(Action<string> credentialsRevokedCallback);
        void Update();
    }
}

namespace AppleAuth.Extensions
{
    public static class AppleErrorExtensions
    {
        public static AuthorizationErrorCode GetAuthorizationErrorCode(this IAppleError error) =>
            Enum.IsDefined(typeof(AuthorizationErrorCode), error.Code) ? (AuthorizationErrorCode)error.Code : AuthorizationErrorCode.Unknown;
    }
}

namespace AppleAuth.Native
{
    public class PayloadDeserializer : IPayloadDeserializer { }
}

namespace AppleAuth
{
    public struct AppleAuthLoginArgs
    {
        public readonly LoginOptions Options;
        public readonly string Nonce;
        public readonly string State;
        public AppleAuthLoginArgs(LoginOptions options, string nonce = null, string state = null) { Options = options; Nonce = nonce; State = state; }
    }

    public struct AppleAuthQuickLoginArgs
    {
    }

    class NotSupportedError : IAppleError
    {
        public int Code => (int)AuthorizationErrorCode.Failed;
        public string Domain => "com.apple.AuthenticationServices.AuthorizationError";
        public string LocalizedDescription => "Sign in with Apple is not supported on this platform.";
        public override string ToString() => Domain + " " + Code + ": " + LocalizedDescription;
    }

    public class AppleAuthManager : IAppleAuthManager
    {
        public static bool IsCurrentPlatformSupported => false;

        readonly List<Action> pending = new List<Action>();

        public AppleAuthManager(IPayloadDeserializer payloadDeserializer) { }

        void Fail(Action<IAppleError> errorCallback) { if (errorCallback != null) pending.Add(() => errorCallback(new NotSupportedError())); }

        public void QuickLogin(AppleAuthQuickLoginArgs quickLoginArgs, Action<ICredential> successCallback, Action<IAppleError> errorCallback) => Fail(errorCallback);
        public void LoginWithAppleId(AppleAuthLoginArgs loginArgs, Action<ICredential> successCallback, Action<IAppleError> errorCallback) => Fail(errorCallback);
        public void GetCredentialState(string userId, Action<CredentialState> successCallback, Action<IAppleError> errorCallback) => Fail(errorCallback);
        public void SetCredentialsRevokedCallback(Action<string> credentialsRevokedCallback) { }

        public void Update()
        {
            var now = pending.ToArray();
            pending.Clear();
            foreach (var callback in now) callback();
        }
    }
}
