/*
 * Drives LingManager's trial and activation paths and the activation view model, using the licence
 * files in the tests' own folder. The constructor deletes both files, so each test starts with
 * neither. StartTrial writes a trial file in the manager's format so that a test can back-date the
 * trial, and TrialStart decrypts the file to check the day it kept. InDutch runs activation under
 * another thread culture to show that the stored date does not follow the interface language. The
 * last test checks which guarded MainViewModel methods an unactivated copy is refused and which
 * message each refusal carries.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Threading;
using Evvavan.Dependencies;
using Evvavan.Model;
using Evvavan.Model.Extensions;
using Evvavan.Model.Ling;
using Evvavan.Resources;
using Evvavan.ViewModel;
using Xunit;

namespace Evvavan.Tests
{
    /// <summary>
    /// No licence server can be reached here: with no network LingManager takes its offline path,
    /// with one the request fails; either way the copy stays unactivated.
    /// </summary>
    public class LicenceTests
    {
        private static string TrialFile => Path.Combine(TestEnvironment.EvvaVanFolder, "trv.bm");
        private static string ActivationFile => Path.Combine(TestEnvironment.EvvaVanFolder, "actv.bm");

        /// <summary>
        /// xUnit creates a new instance for every test, so this runs before each one; File.Delete
        /// does nothing when the file is absent.
        /// </summary>
        public LicenceTests()
        {
            File.Delete(ActivationFile);
            File.Delete(TrialFile);
        }

        /// <summary>
        /// Reads the private constant trv by reflection (GetRawConstantValue works only on const
        /// fields), so the file is encrypted with the key LingManager itself uses.
        /// </summary>
        private static string TrialKey => (string)typeof(LingManager).GetField("trv", BindingFlags.NonPublic | BindingFlags.Static).GetRawConstantValue();

        /// <summary>
        /// Writes the trial file as LingManager does under en-US, with the trial started on the given day.
        /// </summary>
        private static void StartTrial(DateTime started)
        {
            // The plain text is the start day as MM/dd/yy followed by "#1". The en-US culture
            // fixes the '/' separator whatever the thread culture is.
            File.WriteAllText(TrialFile, StringCipher.Encrypt(started.ToString("MM/dd/yy", new CultureInfo("en-US")) + "#1", TrialKey));
        }

        /// <summary>
        /// The first day of the trial, as the trial file keeps it.
        /// </summary>
        private static DateTime TrialStart()
        {
            // Keeps the part before the first '#' and parses it with the invariant culture, which
            // also writes '/' as the date separator.
            return DateTime.ParseExact(StringCipher.Decrypt(File.ReadAllText(TrialFile), TrialKey).Split('#')[0], "MM/dd/yy", CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Runs the action with the interface language switched to Dutch (App.OnStartup sets the
        /// thread culture to the chosen language).
        /// </summary>
        private static void InDutch(Action action)
        {
            // The culture is restored in finally, so a failing action cannot leave later tests,
            // which run one at a time, under Dutch.
            var culture = Thread.CurrentThread.CurrentCulture;
            Thread.CurrentThread.CurrentCulture = new CultureInfo(Languages.Dutch);
            try
            {
                action();
            }
            finally
            {
                Thread.CurrentThread.CurrentCulture = culture;
            }
        }

        [Fact]
        public void Start_without_activation_begins_the_trial_today_and_a_later_start_keeps_its_first_day_in_any_language()
        {
            var manager = new LingManager();
            InDutch(() => manager.Activate());

            Assert.False(manager.IsActivated);
            // With no trial file, Activate starts one dated today, and the file reads back in the
            // fixed format although the culture was Dutch.
            Assert.Equal(DateTime.Today, TrialStart());

            // Fifteen days back must still be inside the trial; the next test shows that sixteen
            // days back expires it.
            var started = DateTime.Today.AddDays(-15);
            StartTrial(started);
            var later = new LingManager();
            InDutch(() => later.Activate());

            Assert.Equal(started, TrialStart());
            Assert.False(later.IsActivated);
            // Without the server only one thing is required here: the result must not be
            // TrialExpired.
            Assert.NotEqual(LicenseValidationResult.TrialExpired, later.LastActivationResult);
        }

        /// <summary>
        /// TrialViewModel, which lays out the expired trial, has a property of a WPF window type
        /// and cannot load here.
        /// </summary>
        [Fact]
        public void Trial_started_in_English_expires_after_15_days_in_Dutch()
        {
            // Sixteen days is one more than the fifteen that the previous test keeps within the
            // trial.
            StartTrial(DateTime.Now.AddDays(-16));
            var manager = new LingManager();
            InDutch(() => manager.Activate());

            Assert.False(manager.IsActivated);
            Assert.Equal(LicenseValidationResult.TrialExpired, manager.LastActivationResult);
        }

        [Fact]
        public void Empty_key_is_not_valid_syntax()
        {
            var manager = new LingManager { LicenseKey = "" };

            Assert.False(manager.CheckLicenseKeySyntax());
        }

        [Fact]
        public void Activation_with_a_bad_key_shows_invalid_syntax()
        {
            var activation = TestEnvironment.Locator.Activation;
            // This key has four groups of five characters where the next test's key has five, so
            // the syntax check is what rejects it.
            activation.LicenseKey = "ABCDE-12345-FGHIJ-67890";

            activation.Activate.Execute(null);

            Assert.Equal(lang.ActivationInvalidSyntax, activation.ActivationStatus);
            // The controls are enabled again after the refusal, so the key can be corrected and
            // sent again.
            Assert.True(activation.ControlsEnabled);
        }

        [Fact]
        public void Activation_with_a_good_key_fails_without_the_licence_server()
        {
            var activation = TestEnvironment.Locator.Activation;
            activation.LicenseKey = "ABCDE-12345-FGHIJ-67890-KLMNO";

            activation.Activate.Execute(null);

            // This key passes the syntax check and then the request fails, so no activation file
            // is written.
            Assert.Equal(lang.ActivationActivationFailed, activation.ActivationStatus);
            Assert.False(activation.IsActivated);
            Assert.False(File.Exists(ActivationFile));
        }

        [Fact]
        public void Unactivated_copy_is_refused_the_activated_methods_and_a_third_project_file()
        {
            // Both services are the shared SimpleIoc instances, which is why the handler is
            // removed and the project cleared in finally.
            var manager = TestEnvironment.Get<ILingManager>();
            var projects = TestEnvironment.Get<IProjectManager>();
            var failures = new List<EligibilityResult>();
            // Records one entry per refusal; the one permitted import adds none, so the five
            // checks leave four entries.
            EventHandler<EligibilityResult> failed = (s, r) => failures.Add(r);
            manager.EligibilityFailed += failed;
            try
            {
                Assert.False(manager.IsActivated);
                Assert.False(manager.CheckEligible(typeof(MainViewModel), "CompareLogic"));
                Assert.False(manager.CheckEligible(typeof(MainViewModel), "SaveProjectLogic"));
                Assert.False(manager.CheckEligible(typeof(MainViewModel), "SaveProjectAsLogic"));
                // With one file in the project a further import is allowed; with two it is
                // refused, and the count 2 is formatted into the message.
                projects.SetProject(ProjectTests.ProjectWithFiles(1));
                Assert.True(manager.CheckEligible(typeof(MainViewModel), "ImportIfcLogic"));
                projects.SetProject(ProjectTests.ProjectWithFiles(2));
                Assert.False(manager.CheckEligible(typeof(MainViewModel), "ImportIfcLogic"));
            }
            finally
            {
                manager.EligibilityFailed -= failed;
                projects.SetProject(null);
            }

            // SaveProjectLogic is refused silently with an empty message, while the other three
            // refusals are modal and carry their resource text.
            Assert.Collection(failures,
                r => Assert.Equal((EligibilityAction.ModalFail, lang.ComparisonEligibilityError), (r.Action, r.Message)),
                r => Assert.Equal((EligibilityAction.SilentFail, ""), (r.Action, r.Message)),
                r => Assert.Equal((EligibilityAction.ModalFail, lang.EligibleSaveProjectError), (r.Action, r.Message)),
                r => Assert.Equal((EligibilityAction.ModalFail, string.Format(lang.EligibleProjectItemCountError, 2)), (r.Action, r.Message)));
        }
    }
}
