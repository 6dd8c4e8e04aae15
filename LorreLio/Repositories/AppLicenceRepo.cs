/*
 * Checks licence submissions and maps activation codes to licence tokens against fixed values held
 * in code. ActivateLicence hands out the same two tokens that ValidateAppLicence accepts, so an
 * activated client can then validate and receive its domain ID.
 */
using System;
using ServiceStack.OrmLite;
using TellaZo.DataLayer;
using TellaZo.DataLayer.Model;

namespace LorreLio.Repositories
{
    public class AppLicenceRepo : RepositoryBase
    {
        #region Constructors

        public AppLicenceRepo() : base("SERVICE") { }

        #endregion

        #region Method


        /// <summary>
        /// The checks run in order: any blank argument, then an app ID that isn't the exact
        /// expected value, then an unknown token. Every failure returns before domainID is
        /// assigned, so it stays null. appVersion is only checked for being non-blank.
        /// </summary>
        public LoginStatusType ValidateAppLicence(string licenceToken, string appID, string appVersion, out string domainID)
        {
            domainID = null;
            if (StringHelper.AnyNullOrWhiteSpace(licenceToken, appID, appVersion))
            {
                return LoginStatusType.InvalidSubmission;
            }

            if(!appID.CompareTo("Iris4A").Equals(0))
            {
                // Wrong client app
                return LoginStatusType.ClientVersionMismatch;
            }

            if (licenceToken.CompareTo("TestLicence01") == 0)
            {
                domainID = "TEST";
            }
            else if (licenceToken.CompareTo("TestLicence02") == 0)
            {
                domainID = "PELLERIA";
            }
            else
            {
                return LoginStatusType.InvalidSubmission;
            }

            return LoginStatusType.RequestedSeedInfoOK;
        }

        /// <summary>
        /// A null login throws NullReferenceException here.
        /// </summary>
        public LoginStatusType ValidateAppLicence(UserLogin login, out string domainID)
        {
            return ValidateAppLicence(login.LicenceToken, login.AppID, login.AppVersion, out domainID);
        }

        public void AddUserLogin(UserLogin login, LoginStatusType statusType)
        {
        }

        public void UpdateUserLogin(UserLogin login, LoginStatusType statusType)
        {
        }

        /// <summary>
        /// An unmatched code returns the result with LicenceToken left at its default; a null
        /// ActivationCode throws on CompareTo.
        /// </summary>
        public LicenceActivationResult ActivateLicence(LicenceActivationRequest request)
        {
            LicenceActivationResult result = new LicenceActivationResult();

            if(request.ActivationCode.CompareTo("TEST0001") == 0)
            {
                result.LicenceToken = "TestLicence01";
            }
            else if (request.ActivationCode.CompareTo("TEST0002") == 0)
            {
                result.LicenceToken = "TestLicence02";
            }
            return result;
        }
        #endregion
    }
}
