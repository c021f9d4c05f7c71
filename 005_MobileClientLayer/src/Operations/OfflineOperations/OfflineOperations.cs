/*
 * Builds the offline implementation of IOperations for one user profile. It owns one operation
 * object per area, each constructed with a reference back to this instance, and exposes them
 * through public fields and explicit interface members. It produces the shared pieces the
 * operation objects use on demand: the database path, context provider, Repository and
 * UserDataAccess. Each read of NewRepository or UserDataAccess yields a new instance. Construction
 * sets a static encryption version, optionally creates or migrates the database, creates the
 * remaining operation objects and stores the data-access configuration last. Each access object
 * receives whatever UserContext holds at the moment it is built.
 */
using System;
using MobileClientLayer.Data;
using MobileClientLayer.Operations.IOperations;
using MobileClientLayer.Operations.Interfaces;
using MobileClientLayer.Session;
using OfflineAccessDataLayer.Database.Context;
using OfflineAccessDataLayer.Database.DataAccess;
using OfflineAccessDataLayer.Manager;
using OfflineAccessDataLayer.UserContext;
using OfflineAccessDataLayer.KeyStore;
using AppUtils;

namespace MobileClientLayer.Operations.OfflineOperations
{

    public class OfflineOperations : MobileClientLayer.Operations.IOperations.IOperations
    {
        public OfflineAuthOperations AuthOperations;
        public OfflineContainerOperations ContainerOperations;
        public OfflineOrganisationUnitOperations OrganisationUnitOperations;
        public OfflineOptionOperations OptionOperations;
        public OfflineTagOperations TagOperations;
        public OfflineDatabaseOperations DatabaseOperations;
        public OfflineImageOperations ImageOperations;
        public OfflineBindingOperations BindingOperations;
        public OfflineRightOperations RightOperations;
        public OfflineTemplateOperations TemplateOperation;
        public OfflinePolicyOperations PolicyOperations;
        public OfflineEncryptionOperations EncryptionOperations;

        public UserProfile UserProfile;

        public OfflineOperations(UserProfile dbProfile, DataAccessConfiguration dataAccessConfiguration, bool createOrMigrateDatabase = true)
        {
            UserProfile = dbProfile;

            // EncryptionVersion is set on the BaseManager type, not on this instance, so
            // constructing another OfflineOperations with a different profile changes it for every
            // user of BaseManager.
            BaseManager.EncryptionVersion = dbProfile.EncryptionVersion;

            // Created before the others because the migration call right after needs it.
            DatabaseOperations = new OfflineDatabaseOperations(this);

            // Passing false skips the call and leaves the database file as it is.
            if (createOrMigrateDatabase)
            {
                DatabaseOperations.CreateOrMigrateDatabase();
            }
            
            AuthOperations = new OfflineAuthOperations(this);
            
            ContainerOperations = new OfflineContainerOperations(this);
            OrganisationUnitOperations = new OfflineOrganisationUnitOperations(this);
            OptionOperations = new OfflineOptionOperations(this);
            TagOperations = new OfflineTagOperations(this);
            ImageOperations = new OfflineImageOperations(this);
            BindingOperations = new OfflineBindingOperations(this);
            RightOperations = new OfflineRightOperations(this);
            TemplateOperation = new OfflineTemplateOperations(this);
            PolicyOperations = new OfflinePolicyOperations(this);
            EncryptionOperations = new OfflineEncryptionOperations(this);

            // Assigned last; UserDataAccess dereferences this property, so no constructor step
            // above may read UserDataAccess.
            DataAccessConfiguration = dataAccessConfiguration;
        }


        /// <summary>
        /// Explicit implementations expose the public fields through the interface;
        /// TemplateOperations maps to the field named TemplateOperation.
        /// </summary>
        IAuthOperations MobileClientLayer.Operations.IOperations.IOperations.AuthOperations => AuthOperations;
        
        IContainerOperations MobileClientLayer.Operations.IOperations.IOperations.ContainerOperations => ContainerOperations;


        IOptionOperations MobileClientLayer.Operations.IOperations.IOperations.OptionOperations => OptionOperations;

        IOrganisationUnitOperations MobileClientLayer.Operations.IOperations.IOperations.OrganisationUnitOperations => OrganisationUnitOperations;

        ITagOperations MobileClientLayer.Operations.IOperations.IOperations.TagOperations => TagOperations;

        IDatabaseOperations MobileClientLayer.Operations.IOperations.IOperations.DatabaseOperations => DatabaseOperations;

        IBindingOperations MobileClientLayer.Operations.IOperations.IOperations.BindingOperations => BindingOperations;

        IRightOperations MobileClientLayer.Operations.IOperations.IOperations.RightOperations => RightOperations;

        ITemplateOperations MobileClientLayer.Operations.IOperations.IOperations.TemplateOperations => TemplateOperation;

        IPolicyOperations MobileClientLayer.Operations.IOperations.IOperations.PolicyOperations => PolicyOperations;

        /// <summary>
        /// Not assigned in this class; UserDataAccess passes its current value into each new access
        /// object.
        /// </summary>
        internal UserContext UserContext { get; set; }

        internal UserSensitiveData UserSensitiveData { get; set; }

        internal DataAccessConfiguration DataAccessConfiguration { get; set; }

        public string GetDbPath()
        {
            // The path comes from the profile given at construction; the database operations
            // derive companion and backup names from it.
            return UserProfile.DatabasePath;
        }

        /// <summary>
        /// The context is keyed by the profile's DatabasePath.
        /// </summary>
        internal IGenericContextProvider CreateContextProvider(UserProfile profile)
        {
            // Uses the shared factory instance, so a profile other than UserProfile can be passed
            // in.
            return MobileDbContextFactory.Instance.Create(profile.DatabasePath);
        }


        public Repository NewRepository
        {
            // A new Repository and context provider on every read; reading this twice gives two
            // independent repositories.
            get { return new Repository(CreateContextProvider(UserProfile), 0); }
        }

        internal Session.UserDataAccess UserDataAccess
        {
            // Built on every read from a new Repository; the operation classes wrap it in using so
            // it is disposed after each call.
            get { return new Session.UserDataAccess(NewRepository, UserContext, DataAccessConfiguration.ImagePath); }
        }
    }
}
