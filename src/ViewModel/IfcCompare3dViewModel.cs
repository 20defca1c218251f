/*
 * Supplies the two IFC models shown side by side in a 3D comparison, plus their titles and the
 * element currently selected in each. Nothing is loaded at construction. The models are looked up
 * only when the InitializeCompare3dViewModel notification arrives on the default messenger. That
 * lookup searches every project item tree for the nodes whose FileRef matches the project's
 * original and destination comparison references, and keeps each node's comparison model, name and
 * version. It then raises change notifications for both models and broadcasts the two titles, so
 * the viewers can update their captions.
 */
using Evvavan.Dependencies;
using Evvavan.Model;
using Evvavan.Model.Extensions;
using Evvavan.Model.Project;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Ioc;
using System;
using System.Linq;
using System.Text;
using Xbim.Common;
using Xbim.Ifc;

namespace Evvavan.ViewModel
{
    /// <summary>
    /// Responsible for 3D comparison view.
    /// </summary>
    public class IfcCompare3dViewModel: ViewModelBase
    {
        // Internals
        private IProjectManager projectManager;

        public IfcStore OriginalModel { get; set; }
        public IfcStore DestinationModel { get; set; }

        public string OriginalModelTitle
        {
            get
            {
                var sb = new StringBuilder();
                sb.Append(Resources.lang.IfcCompare3dOriginalModel);

                // Without a known name only the caption is returned. With name "Wall" and version
                // "2" it yields the caption plus " (Wall  v: 2)", and the two appends leave a
                // double space before "v:".
                if (this.originalModel3dName != null)
                {
                    sb.Append(" (").Append(this.originalModel3dName).Append(" ").Append(" v: ").Append(this.originalModel3dVersion).Append(")");
                }

                return sb.ToString();
            }
        }

        /// <summary>
        /// Built the same way as OriginalModelTitle, from the destination name and version.
        /// </summary>
        public string DestinationModelTitle
        {
            get
            {
                var sb = new StringBuilder();
                sb.Append(Resources.lang.IfcCompare3dDestinationModel);

                if (this.destinationModel3dName != null)
                {
                    sb.Append(" (").Append(this.destinationModel3dName).Append(" ").Append(" v: ").Append(this.destinationModel3dVersion).Append(")");
                }

                return sb.ToString();
            }
        }

        /// <summary>
        /// Selected element per viewer; the setters raise change notifications so bindings follow
        /// the selection.
        /// </summary>
        private IPersistEntity currentOriginalElement;
        private IPersistEntity currentDestinationElement;

        private string originalModel3dName;
        private string originalModel3dVersion;
        private string destinationModel3dVersion;
        private string destinationModel3dName;

        public IPersistEntity CurrentOriginalElement
        {
            get
            {
                return this.currentOriginalElement;
            }
            set
            {
                this.currentOriginalElement = value;
                RaisePropertyChanged("CurrentOriginalElement");
            }
        }

        public IPersistEntity CurrentDestinationElement
        {
            get
            {
                return this.currentDestinationElement;
            }
            set
            {
                this.currentDestinationElement = value;
                RaisePropertyChanged("CurrentDestinationElement");
            }
        }

        /// <summary>
        /// Not cached: each read asks the project manager, so a project replaced through SetProject
        /// is used on the next lookup.
        /// </summary>
        public EvvavanProject Project
        {
            get
            {
                return projectManager.GetProject();
            }
            set
            {
                projectManager.SetProject(value);
            }
        }

        public IfcCompare3dViewModel()
        {
            projectManager = SimpleIoc.Default.GetInstance<IProjectManager>();

            RegisterMessenger();
        }

        private void RegisterMessenger()
        {
            GalaSoft.MvvmLight.Messaging.Messenger.Default.Register<GalaSoft.MvvmLight.Messaging.NotificationMessage>(this, MessageReceived);
        }

        private void MessageReceived(GalaSoft.MvvmLight.Messaging.NotificationMessage message)
        {
            switch (message.Notification)
            {
                case MessagingConstants.InitializeCompare3dViewModel:
                    this.RegisterProjectItems();
                    break;
            }
        }

        private void RegisterProjectItems()
        {
            // Each tree overwrites the fields on a match, so when several trees match the last one
            // wins. When none matches, the earlier model, name and version are kept.
            this.Project.ProjectItems.ForEach(p =>
            {
                var r = p.Find(c => c.FileRef == this.Project.OriginalComparisonElement);

                if (r != null)
                {
                    this.OriginalModel = (r as EvvavanProjectItem).Node.ComparisonModel;
                    this.originalModel3dName = (r as EvvavanProjectItem).Node.Name;
                    this.originalModel3dVersion = (r as EvvavanProjectItem).Node.Version;
                }
            });

            this.Project.ProjectItems.ForEach(p =>
            {
                var r = p.Find(c => c.FileRef == this.Project.DestinationComparisonElement);

                if (r != null)
                {
                    this.DestinationModel = (r as EvvavanProjectItem).Node.ComparisonModel;
                    this.destinationModel3dName = (r as EvvavanProjectItem).Node.Name;
                    this.destinationModel3dVersion = (r as EvvavanProjectItem).Node.Version;
                }
            });

            // Only the models are raised here. The titles have no change notification and travel
            // as message content below instead.
            RaisePropertyChanged("OriginalModel");
            RaisePropertyChanged("DestinationModel");

            // The titles are built only after both lookups, so they already include the names and
            // versions found above.
            GalaSoft.MvvmLight.Messaging.Messenger.Default.Send(new GalaSoft.MvvmLight.Messaging.NotificationMessage(this, this.OriginalModelTitle, MessagingConstants.TitleOriginal3dViewerChanged));
            GalaSoft.MvvmLight.Messaging.Messenger.Default.Send(new GalaSoft.MvvmLight.Messaging.NotificationMessage(this, this.DestinationModelTitle, MessagingConstants.TitleDestination3dViewerChanged));
        }
    }
}
