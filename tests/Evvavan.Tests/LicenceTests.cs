using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Evvavan.Dependencies;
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

        public LicenceTests()
        {
            File.Delete(ActivationFile);
            File.Delete(TrialFile);
        }

        /// <summary>
        /// Writes the trial file as LingManager does, with the trial started on the given day.
        /// </summary>
        private static void StartTrial(DateTime started)
        {
            var key = (string)typeof(LingManager).GetField("trv", BindingFlags.NonPublic | BindingFlags.Static).GetRawConstantValue();
            File.WriteAllText(TrialFile, StringCipher.Encrypt(started.ToString("MM/dd/yy") + "#1", key));
        }

        [Fact]
        public void Copy_without_activation_data_is_not_activated_and_starts_its_trial()
        {
            var manager = new LingManager();
            manager.Activate();

            Assert.False(manager.IsActivated);
            Assert.True(File.Exists(TrialFile));
            Assert.NotEqual(LicenseValidationResult.TrialExpired, manager.LastActivationResult);
        }

        /// <summary>
        /// TrialViewModel, which lays out the expired trial, has a property of a WPF window type
        /// and cannot load here.
        /// </summary>
        [Theory]
        [InlineData(15, false)]
        [InlineData(16, true)]
        public void Trial_expires_after_15_days(int daysAgo, bool expired)
        {
            StartTrial(DateTime.Now.AddDays(-daysAgo));
            var manager = new LingManager();
            manager.Activate();

            Assert.False(manager.IsActivated);
            Assert.Equal(expired, manager.LastActivationResult == LicenseValidationResult.TrialExpired);
        }

        [Theory]
        [InlineData(" abcde-12345-fghij-67890-klmno ", true)]
        [InlineData("ABCDE-12345-FGHIJ-67890", false)]
        [InlineData("", false)]
        public void Key_syntax_is_five_groups_of_five(string key, bool valid)
        {
            var manager = new LingManager { LicenseKey = key };

            Assert.Equal(valid, manager.CheckLicenseKeySyntax());
        }

        [Fact]
        public void Activation_with_a_bad_key_shows_invalid_syntax()
        {
            var activation = TestEnvironment.Locator.Activation;
            activation.LicenseKey = "ABCDE-12345";

            activation.Activate.Execute(null);

            Assert.Equal(lang.ActivationInvalidSyntax, activation.ActivationStatus);
            Assert.True(activation.ControlsEnabled);
        }

        [Fact]
        public void Activation_with_a_good_key_fails_without_the_licence_server()
        {
            var activation = TestEnvironment.Locator.Activation;
            activation.LicenseKey = "ABCDE-12345-FGHIJ-67890-KLMNO";

            activation.Activate.Execute(null);

            Assert.Equal(lang.ActivationActivationFailed, activation.ActivationStatus);
            Assert.False(activation.IsActivated);
            Assert.False(File.Exists(ActivationFile));
        }

        [Fact]
        public void Unactivated_copy_is_refused_the_activated_methods_and_a_third_project_file()
        {
            var manager = TestEnvironment.Get<ILingManager>();
            var projects = TestEnvironment.Get<IProjectManager>();
            var failures = new List<EligibilityResult>();
            EventHandler<EligibilityResult> failed = (s, r) => failures.Add(r);
            manager.EligibilityFailed += failed;
            try
            {
                Assert.False(manager.IsActivated);
                Assert.False(manager.CheckEligible(typeof(MainViewModel), "CompareLogic"));
                Assert.False(manager.CheckEligible(typeof(MainViewModel), "SaveProjectLogic"));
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

            Assert.Collection(failures,
                r => Assert.Equal((EligibilityAction.ModalFail, lang.ComparisonEligibilityError), (r.Action, r.Message)),
                r => Assert.Equal((EligibilityAction.SilentFail, ""), (r.Action, r.Message)),
                r => Assert.Equal((EligibilityAction.ModalFail, string.Format(lang.EligibleProjectItemCountError, 2)), (r.Action, r.Message)));
        }
    }
}
