using System.Collections.Generic;
using System.Linq;
using Evvavan.Dependencies;
using Evvavan.Model.Xbim;
using Evvavan.Resources;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Ioc;

namespace Evvavan.ViewModel
{
    /// <summary>
    /// Area calculation tab model: lists the elements of the chosen calculation type in the model
    /// shown in the 3D view, with their areas, and sums the included minus the subtracted ones.
    /// </summary>
    public class AreaCalculationViewModel : ViewModelBase
    {
        private AreaCalculationTypeOption selectedType;

        public List<AreaCalculationTypeOption> Types { get; } = new List<AreaCalculationTypeOption>
        {
            new AreaCalculationTypeOption(AreaCalculationType.FirstFloorElements, lang.FirstFloorElements),
            new AreaCalculationTypeOption(AreaCalculationType.AllFloorElements, lang.AllFloorElements),
            new AreaCalculationTypeOption(AreaCalculationType.RoofElements, lang.RoofElements),
            new AreaCalculationTypeOption(AreaCalculationType.Facade, lang.Facade),
            new AreaCalculationTypeOption(AreaCalculationType.AllWindows, lang.AllWindows),
            new AreaCalculationTypeOption(AreaCalculationType.AllDoors, lang.AllDoors)
        };

        public List<AreaCalculationInclusionOption> Inclusions { get; } = new List<AreaCalculationInclusionOption>
        {
            new AreaCalculationInclusionOption(AreaCalculationInclusion.Include, lang.Include),
            new AreaCalculationInclusionOption(AreaCalculationInclusion.Exclude, lang.Exclude),
            new AreaCalculationInclusionOption(AreaCalculationInclusion.Subtract, lang.Subtract)
        };

        public AreaCalculationTypeOption SelectedType
        {
            get { return selectedType; }
            set { selectedType = value; ListItems(); }
        }

        public List<AreaCalculationItem> Items { get; set; }

        public double Sum { get; set; }

        public RelayCommand Calculate { get; set; }

        public AreaCalculationViewModel()
        {
            Calculate = new RelayCommand(() =>
            {
                Sum = Items?.Sum(i => i.Inclusion == AreaCalculationInclusion.Include ? i.Area
                    : i.Inclusion == AreaCalculationInclusion.Subtract ? -i.Area : 0) ?? 0;
                RaisePropertyChanged(nameof(Sum));
            });
        }

        private void ListItems()
        {
            var model = SimpleIoc.Default.GetInstance<MainViewModel>().CurrentModel;
            var calculator = SimpleIoc.Default.GetInstance<IAreaCalculator>();
            Items = SimpleIoc.Default.GetInstance<IProductSelector>().GetAllElementsByCalculationType(model, selectedType.Type)
                .Select(p => new AreaCalculationItem { Name = p.Name ?? string.Empty, Area = calculator.GetArea(p, model) }).ToList();
            RaisePropertyChanged(nameof(SelectedType));
            RaisePropertyChanged(nameof(Items));
        }
    }
}
