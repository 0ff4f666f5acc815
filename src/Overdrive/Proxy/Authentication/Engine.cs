/*
 * Runs one authentication command, chosen by a single command-line flag, and turns the outcome
 * into an integer exit code. Run checks the argument count, lowercases the flag and dispatches to
 * Login, ClearCache, Relogin or IsFirstTime. Each of these delegates to the injected login helper,
 * traces the outcome and converts any exception into a code instead of letting it escape. Relogin
 * chains ClearCache and Login in that order.
 */
using System;
using System.Linq;

namespace Overdrive.Proxy.Authentication
{
    public class Engine : BaseEngine
    {
        public ILoginHelper login;
        public Engine(ILoginHelper lg , Sage.Data.Exchange.Model.IServiceProvider sp) : base("Authentication", sp) { login = lg; }

        public override int Run(string[] args)
        {
            // Exactly one flag is accepted, so extra or absent arguments return WrongArgNumber
            // before the helper is touched.
            if (args.Count() != 1)
            {
                return (int)ReturnCodes.WrongArgNumber;
            }

            // Lowercasing makes the flags case-insensitive, so "--LOGIN" matches "--login"; the
            // lowered value is also written back into the caller's array.
            args[0] = args[0].ToLower();
            switch (args[0])
            {
                case "-ft":
                case "--first_time":
                    return IsFirstTime();
                case "-r":
                case "--relogin":
                    return Relogin();
                case "-l":
                case "--login":
                    return Login();
                case "-c":
                case "--clear":
                    return ClearCache();
                default:
                    return (int)ErrorCode.UnknownCommand;

            }
        }

        public int Login()
        {
            try
            {
                login.Login();
                TraceInformation(String.Format("Successed to login"), "No data set");
                return (int)ErrorCode.Success;
            }
            catch (Exception e)
            {
                TraceError(String.Format("Failed to login: {0}", e.Message), "No data set");
                return (int)ErrorCode.Error;
            }

        }
        public int ClearCache()
        {
            try { 
                login.ClearCache();
                TraceInformation(String.Format("Successed to clear the cache"), "No data set");
                return (int)ErrorCode.Success;
            }
            catch (Exception e)
            {
                TraceError(String.Format("Failed to clear the cache: {0}", e.Message), "No data set");
                return (int)ErrorCode.AuthenticationFailedCacheCleaning;
            }
        }
        public int Relogin()
        {
            var clearCode = ClearCache();
            // If clearing the cache fails, its own code (AuthenticationFailedCacheCleaning) is
            // returned and Login is never attempted.
            if (clearCode != (int)ErrorCode.Success)
            {
                return clearCode;
            }

            return Login();

        }
        public int IsFirstTime()
        {
            try { 
                bool res = login.IsFirstTime();
                TraceInformation(String.Format("Successed to ask for first time use"), "No data set");
                // The result has three states: 1 for first use, 0 otherwise, and -1 when the
                // helper throws.
                return res?1:0 ;
            }
            catch (Exception e)
            {
                TraceError(String.Format("Failed to ask for first time use: {0}", e.Message), "No data set");
                return -1;
            }
        }

    }
    
}
