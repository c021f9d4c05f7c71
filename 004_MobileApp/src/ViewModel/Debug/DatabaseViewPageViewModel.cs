/*
 * Runs the text bound to DbQuery against the session's offline database through
 * QueryDatabaseToStringCommand, then publishes the result count and text through bound properties.
 * The page must first pass in its result ScrollView through SetParentViewCommand so that each new
 * result can be scrolled back to the top. Until then the scroll step is skipped.
 */
using System;
using MobileApp.Session;
using MobileApp.Utils;
using MobileApp.ViewModel.Base;
using Xamarin.Forms;

namespace MobileApp.ViewModel.Debug
{
    /// <summary>
    /// Runs a SQL query on the session's offline database and shows the result as text.
    /// </summary>
    public class DatabaseViewPageViewModel : PageViewModelBase
    {
        #region Private Fields

        private string _dbQuery;
        private int _resultSetCount;
        private string _dbQueryResult;
        /// <summary>
        /// Stays null until SetParentViewCommand runs. QueryDatabaseToString checks for null before
        /// scrolling.
        /// </summary>
        private ScrollView _resultScrollView;

        private DelegateCommand _queryDatabaseToStringCommand;
        private DelegateCommand<ScrollView> _setParentViewCommand;

        #endregion

        public DatabaseViewPageViewModel(AppSession session) : base(session)
        {
        }

        #region Public Properties

        public string DbQuery
        {
            get => _dbQuery;
            set => SetProperty(ref _dbQuery, value, nameof(DbQuery));
        }

        public int ResultSetCount
        {
            get => _resultSetCount;
            // The setter is private, so only a query run changes the count and the result text.
            private set => SetProperty(ref _resultSetCount, value, nameof(ResultSetCount));
        }

        public string DbQueryResult
        {
            get => _dbQueryResult;
            private set => SetProperty(ref _dbQueryResult, value, nameof(DbQueryResult));
        }

        #endregion

        #region Methods

        /// <summary>
        /// Runs whatever DbQuery holds when the command fires. A null or empty query is passed on
        /// unchanged.
        /// </summary>
        private async void QueryDatabaseToString()
        {
            try
            {
                var result = Session.DataAccess.Operations.DatabaseOperations.ExecuteQueryToString(DbQuery);
                // The count and the text are set from the same result, so both describe the same
                // run.
                ResultSetCount = result.ResultSetCount;
                DbQueryResult = result.ResultString;
            }
            catch (Exception ex)
            {
                // A faulty query is shown in place of the result.
                ResultSetCount = 0;
                DbQueryResult = ex.Message;
            }

            // A new result is shown from its start.
            if (_resultScrollView != null)
                await _resultScrollView.ScrollToAsync(0, 0, false);
        }

        #endregion

        #region Commands

        /// <summary>
        /// Created on first access and then cached, so every binding gets the same command
        /// instance.
        /// </summary>
        public DelegateCommand QueryDatabaseToStringCommand => _queryDatabaseToStringCommand ?? (_queryDatabaseToStringCommand = new DelegateCommand(QueryDatabaseToString));

        /// <summary>
        /// The page hands over its result ScrollView when it appears.
        /// </summary>
        public DelegateCommand<ScrollView> SetParentViewCommand => _setParentViewCommand ?? (_setParentViewCommand = new DelegateCommand<ScrollView>(view => _resultScrollView = view));

        #endregion
    }
}
