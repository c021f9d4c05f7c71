namespace OfflineAccessDataLayer.Filter
{
    using System;
    using System.Collections.Generic;
    using OfflineAccessDataLayer.Database.MtoEntity;

    public class ListFilterObjectIds : ListFilterObject
    {
        /// <summary>
        /// Starts as an empty list, not null, so ids can be added at once.
        /// </summary>
        public List<Guid> Ids { get; set; } = new List<Guid>();
    }

    public class ListFilterObjectValidState : ListFilterObject
    {
        public ValidState State { get; set; }

        /// <summary>Also counts data whose expiry falls within the reminder time.</summary>
        public bool UseReminderTime { get; set; }
    }

    public class ListFilterObjectCredentialCheckResult : ListFilterObject
    {
        public CredentialCheckResult Result { get; set; }
        public CredentialCheckResult CredentialCheckResult { get; set; }
    }

    public class ListFilterObjectDiscoveredAccountSourceTask : ListFilterObject
    {
        public Guid? TaskId { get; set; }
    }

    public class ListFilterObjectDiscoveredAccountSourceResetable : ListFilterObject
    {
        private bool _resetable;

        /// <summary>
        /// Setting the flag also sets Ident to "True" or "False". Until it is first set, Ident is
        /// not touched. Writing Ident directly afterwards breaks that link.
        /// </summary>
        public bool Resetable
        {
            get => _resetable;
            set
            {
                _resetable = value;
                Ident = _resetable.ToString();
            }
        }
    }

    public class ListFilterObjectDiscoveredAccountSourceTransferedToPasswordReset : ListFilterObject
    {
        private bool _transferedToPasswordReset;

        /// <summary>
        /// Like Resetable, setting this also sets Ident to "True" or "False".
        /// </summary>
        public bool TransferedToPasswordReset
        {
            get => _transferedToPasswordReset;
            set
            {
                _transferedToPasswordReset = value;
                Ident = _transferedToPasswordReset.ToString();
            }
        }
    }
}
