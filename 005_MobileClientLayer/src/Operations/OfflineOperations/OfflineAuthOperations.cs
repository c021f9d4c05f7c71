/*
 * Checks the offline user's password against locally stored keys. Login also builds the key
 * material and user context that the other offline operations read from the shared
 * OfflineOperations. CheckPassword only answers yes or no. Login stores UserSensitiveData and
 * UserContext on Operations, and container decryption and updates depend on these, so a successful
 * Login must come before those calls.
 */
using AppUtils.Exceptions;
using MobileClientLayer.Operations.Interfaces;
using OfflineAccessDataLayer.KeyStore;
using OfflineAccessDataLayer.Manager;
using OfflineAccessDataLayer.UserContext;
using System;

namespace MobileClientLayer.Operations.OfflineOperations
{
    public class OfflineAuthOperations : OfflineBaseOperations, IAuthOperations
    {
        public OfflineAuthOperations(OfflineOperations operations) : base(operations)
        {
        }

        /// <summary>
        /// A null password throws WrongPasswordException instead of returning false, and a missing
        /// current user throws a plain Exception. Nothing is stored, so the shared state stays the
        /// same either way.
        /// </summary>
        public bool CheckPassword(string password)
        {
            if (password == null)
            {
                throw new WrongPasswordException("OfflineAuthOperations.Login: Wrong Password");
            }

            using (var userDataAccess = UserDataAccess)
            {
                var organisationManager = userDataAccess.OrganisationManager;
                var currentUser = organisationManager.GetCurrentUser();
                if (currentUser == null)
                    throw new Exception("OfflineAuthOperations.Login: No Current Offline User found");

                // The whole test is whether a right key can be obtained for the current user with
                // this password.
                var rightKey = organisationManager.GetUserRightKey(currentUser.Id, password);
                return rightKey != null;
            }
        }

        public void Login(string password)
        {
            if (password == null)
            {
                throw new WrongPasswordException("OfflineAuthOperations.Login: Wrong Password");
            }

            // This access object is built from the UserContext that was stored before this login,
            // because the new context is assigned only at the end.
            using (var userDataAccess = UserDataAccess)
            {
                var organisationManager = userDataAccess.OrganisationManager;
                var currentUser = organisationManager.GetCurrentUser();
                if (currentUser == null)
                    throw new Exception("OfflineAuthOperations.Login: No Current Offline User found");

                var userSensitiveData = new UserSensitiveData();
                var rightKey = organisationManager.GetUserRightKey(currentUser.Id, password);

                if (rightKey == null)
                    throw new WrongPasswordException("OfflineAuthOperations.Login: Wrong Password");

                var userKey = new UserKey(currentUser, rightKey);
                userSensitiveData.UserKey = userKey;

                // The user's role data rights are added to the new user key, so the stored key
                // carries them along with the user's own right key.
                var roles = userDataAccess.RoleManager.GetRoleDataRightsForUserWithId(currentUser.Id);
                userKey.AddRoleKeys(roles);

                // Shared state is written only after every check has passed, so a wrong password
                // leaves any earlier login in place.
                this.Operations.UserSensitiveData = userSensitiveData;
                this.Operations.UserContext = new UserContext
                {
                    User = currentUser,
                    UserId = currentUser.Id
                };
            }
        }

        /// <summary>
        /// Returns whatever context Login last stored on the shared Operations.
        /// </summary>
        public UserContext GetUserContext()
        {
            return this.Operations.UserContext;
        }
    }
}
