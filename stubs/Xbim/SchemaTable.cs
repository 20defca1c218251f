// Stands in for the xBIM library's schema metadata; written from the callers in this project. Lists the express
// types of IFC2X3 and IFC4 the program meets (products, relationships, properties, quantities, materials, units),
// each under its supertype; records of other types are kept as plain entities.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Reflection.Emit;
using Xbim.Common.Metadata;
using Xbim.Common.Step21;
using Xbim.Ifc.Entities;

namespace Xbim.Ifc
{
    /// <summary>
    /// Unlike xBIM, which builds ExpressMetaData by reflection over a compiled class for every
    /// entity of a schema, this stub takes its types from the text tables below, so an express name
    /// missing from them has no express type at all.
    /// </summary>
    internal static class SchemaTable
    {
        // Each line: "Supertype: Subtype Subtype ..."; a line starting with ':' lists types without supertype.
        private const string Common = @"
: IfcRoot IfcProperty IfcPhysicalQuantity IfcMaterialList IfcUnitAssignment IfcNamedUnit IfcDerivedUnit IfcMonetaryUnit
IfcRoot: IfcObjectDefinition IfcRelationship IfcPropertyDefinition
IfcObjectDefinition: IfcObject IfcTypeObject
IfcObject: IfcProduct IfcGroup IfcActor IfcControl IfcProcess IfcResource
IfcGroup: IfcSystem IfcZone
IfcProduct: IfcElement IfcAnnotation IfcGrid IfcPort IfcProxy
IfcPort: IfcDistributionPort
IfcProduct: IfcStructuralItem IfcStructuralActivity
IfcStructuralItem: IfcStructuralConnection IfcStructuralMember
IfcStructuralConnection: IfcStructuralCurveConnection IfcStructuralPointConnection IfcStructuralSurfaceConnection
IfcStructuralMember: IfcStructuralCurveMember IfcStructuralSurfaceMember
IfcStructuralCurveMember: IfcStructuralCurveMemberVarying
IfcStructuralSurfaceMember: IfcStructuralSurfaceMemberVarying
IfcStructuralActivity: IfcStructuralAction IfcStructuralReaction
IfcStructuralAction: IfcStructuralPointAction
IfcStructuralReaction: IfcStructuralPointReaction
IfcElement: IfcBuildingElement IfcDistributionElement IfcElementAssembly IfcElementComponent IfcFeatureElement IfcFurnishingElement IfcTransportElement IfcVirtualElement
IfcBuildingElement: IfcBeam IfcBuildingElementProxy IfcColumn IfcCovering IfcCurtainWall IfcDoor IfcFooting IfcMember IfcPile IfcPlate IfcRailing IfcRamp IfcRampFlight IfcRoof IfcSlab IfcStair IfcStairFlight IfcWall IfcWindow
IfcWall: IfcWallStandardCase
IfcDistributionElement: IfcDistributionControlElement IfcDistributionFlowElement
IfcDistributionFlowElement: IfcFlowTerminal IfcFlowSegment IfcFlowFitting IfcFlowController IfcFlowMovingDevice IfcFlowStorageDevice IfcFlowTreatmentDevice IfcEnergyConversionDevice IfcDistributionChamberElement
IfcElementComponent: IfcDiscreteAccessory IfcFastener
IfcFastener: IfcMechanicalFastener
IfcFeatureElement: IfcFeatureElementAddition IfcFeatureElementSubtraction
IfcFeatureElementAddition: IfcProjectionElement
IfcFeatureElementSubtraction: IfcOpeningElement
IfcSpatialStructureElement: IfcSite IfcBuilding IfcBuildingStorey IfcSpace
IfcTypeObject: IfcTypeProduct
IfcTypeProduct: IfcElementType
IfcElementType: IfcBuildingElementType IfcFurnishingElementType
IfcBuildingElementType: IfcBeamType IfcBuildingElementProxyType IfcColumnType IfcCoveringType IfcCurtainWallType IfcMemberType IfcPlateType IfcRailingType IfcSlabType IfcStairFlightType IfcWallType
IfcFurnishingElementType: IfcFurnitureType
IfcRelationship: IfcRelDecomposes IfcRelConnects IfcRelDefines IfcRelAssociates
IfcRelDecomposes: IfcRelAggregates IfcRelNests
IfcRelConnects: IfcRelContainedInSpatialStructure
IfcRelDefines: IfcRelDefinesByProperties IfcRelDefinesByType
IfcRelAssociates: IfcRelAssociatesMaterial IfcRelAssociatesClassification IfcRelAssociatesDocument IfcRelAssociatesLibrary IfcRelAssociatesApproval
IfcPropertyDefinition: IfcPropertySetDefinition
IfcPropertySetDefinition: IfcPropertySet
IfcProperty: IfcSimpleProperty IfcComplexProperty
IfcSimpleProperty: IfcPropertySingleValue IfcPropertyEnumeratedValue IfcPropertyBoundedValue IfcPropertyListValue IfcPropertyTableValue IfcPropertyReferenceValue
IfcPhysicalQuantity: IfcPhysicalSimpleQuantity IfcPhysicalComplexQuantity
IfcPhysicalSimpleQuantity: IfcQuantityArea IfcQuantityLength IfcQuantityVolume IfcQuantityCount IfcQuantityWeight IfcQuantityTime
IfcNamedUnit: IfcSIUnit IfcConversionBasedUnit IfcContextDependentUnit";

        private const string Ifc2X3 = @"
: IfcMaterial IfcMaterialLayer IfcMaterialLayerSet IfcMaterialLayerSetUsage
IfcObject: IfcProject
IfcProduct: IfcSpatialStructureElement
IfcElement: IfcElectricalElement IfcEquipmentElement
IfcBuildingElement: IfcBuildingElementComponent
IfcBuildingElementComponent: IfcBuildingElementPart IfcReinforcingElement
IfcReinforcingElement: IfcReinforcingBar IfcReinforcingMesh IfcTendon IfcTendonAnchor
IfcFeatureElementSubtraction: IfcEdgeFeature
IfcTypeProduct: IfcDoorStyle IfcWindowStyle
IfcElementType: IfcDistributionElementType
IfcDistributionElementType: IfcDistributionControlElementType IfcDistributionFlowElementType
IfcDistributionControlElementType: IfcActuatorType IfcAlarmType IfcControllerType IfcFlowInstrumentType IfcSensorType
IfcDistributionFlowElementType: IfcDistributionChamberElementType IfcEnergyConversionDeviceType IfcFlowControllerType IfcFlowFittingType IfcFlowMovingDeviceType IfcFlowSegmentType IfcFlowStorageDeviceType IfcFlowTerminalType IfcFlowTreatmentDeviceType
IfcEnergyConversionDeviceType: IfcAirToAirHeatRecoveryType IfcBoilerType IfcChillerType IfcCoilType IfcCondenserType IfcCooledBeamType IfcCoolingTowerType IfcElectricGeneratorType IfcElectricMotorType IfcEvaporativeCoolerType IfcEvaporatorType IfcHeatExchangerType IfcHumidifierType IfcMotorConnectionType IfcSpaceHeaterType IfcTransformerType IfcTubeBundleType IfcUnitaryEquipmentType
IfcFlowControllerType: IfcAirTerminalBoxType IfcDamperType IfcElectricTimeControlType IfcFlowMeterType IfcProtectiveDeviceType IfcSwitchingDeviceType IfcValveType
IfcFlowFittingType: IfcCableCarrierFittingType IfcDuctFittingType IfcJunctionBoxType IfcPipeFittingType
IfcFlowMovingDeviceType: IfcCompressorType IfcFanType IfcPumpType
IfcFlowSegmentType: IfcCableCarrierSegmentType IfcCableSegmentType IfcDuctSegmentType IfcPipeSegmentType
IfcFlowStorageDeviceType: IfcElectricFlowStorageDeviceType IfcTankType
IfcFlowTerminalType: IfcAirTerminalType IfcElectricApplianceType IfcElectricHeaterType IfcFireSuppressionTerminalType IfcGasTerminalType IfcLampType IfcLightFixtureType IfcOutletType IfcSanitaryTerminalType IfcStackTerminalType IfcWasteTerminalType
IfcFlowTreatmentDeviceType: IfcDuctSilencerType IfcFilterType
IfcStructuralAction: IfcStructuralLinearAction IfcStructuralPlanarAction
IfcStructuralLinearAction: IfcStructuralLinearActionVarying
IfcStructuralPlanarAction: IfcStructuralPlanarActionVarying
IfcRelDefinesByProperties: IfcRelOverridesProperties
IfcPropertySetDefinition: IfcDoorLiningProperties IfcDoorPanelProperties IfcEnergyProperties IfcFluidFlowProperties IfcPermeableCoveringProperties IfcReinforcementDefinitionProperties IfcServiceLifeFactor IfcSoundProperties IfcSoundValue IfcSpaceThermalLoadProperties IfcWindowLiningProperties IfcWindowPanelProperties
IfcEnergyProperties: IfcElectricalBaseProperties
IfcPropertySetDefinition: IfcElementQuantity";

        private const string Ifc4 = @"
: IfcPropertyAbstraction IfcMaterialDefinition IfcMaterialUsageDefinition
IfcObjectDefinition: IfcContext
IfcContext: IfcProject IfcProjectLibrary
IfcProduct: IfcSpatialElement
IfcSpatialElement: IfcSpatialStructureElement IfcExternalSpatialStructureElement IfcSpatialZone
IfcExternalSpatialStructureElement: IfcExternalSpatialElement
IfcSystem: IfcDistributionSystem IfcBuildingSystem
IfcElement: IfcCivilElement IfcGeographicElement
IfcBuildingElement: IfcChimney IfcShadingDevice
IfcBeam: IfcBeamStandardCase
IfcColumn: IfcColumnStandardCase
IfcDoor: IfcDoorStandardCase
IfcMember: IfcMemberStandardCase
IfcPlate: IfcPlateStandardCase
IfcSlab: IfcSlabStandardCase IfcSlabElementedCase
IfcWall: IfcWallElementedCase
IfcWindow: IfcWindowStandardCase
IfcOpeningElement: IfcOpeningStandardCase
IfcElementComponent: IfcBuildingElementPart IfcReinforcingElement
IfcReinforcingElement: IfcReinforcingBar IfcReinforcingMesh IfcTendon IfcTendonAnchor
IfcFeatureElementSubtraction: IfcVoidingFeature
IfcFeatureElement: IfcSurfaceFeature
IfcFurnishingElement: IfcFurniture IfcSystemFurnitureElement
IfcFlowTerminal: IfcAirTerminal IfcSanitaryTerminal IfcLightFixture IfcLamp IfcOutlet IfcElectricAppliance IfcFireSuppressionTerminal IfcWasteTerminal IfcSpaceHeater IfcStackTerminal IfcMedicalDevice IfcAudioVisualAppliance IfcCommunicationsAppliance
IfcFlowSegment: IfcPipeSegment IfcDuctSegment IfcCableSegment IfcCableCarrierSegment
IfcFlowFitting: IfcPipeFitting IfcDuctFitting IfcCableFitting IfcCableCarrierFitting IfcJunctionBox
IfcFlowController: IfcValve IfcDamper IfcSwitchingDevice IfcFlowMeter IfcProtectiveDevice IfcElectricDistributionBoard IfcAirTerminalBox IfcElectricTimeControl
IfcFlowMovingDevice: IfcPump IfcFan IfcCompressor
IfcFlowStorageDevice: IfcTank IfcElectricFlowStorageDevice
IfcFlowTreatmentDevice: IfcFilter IfcInterceptor IfcDuctSilencer
IfcEnergyConversionDevice: IfcBoiler IfcChiller IfcCoil IfcCondenser IfcHeatExchanger IfcUnitaryEquipment IfcAirToAirHeatRecovery IfcBurner IfcCooledBeam IfcCoolingTower IfcElectricGenerator IfcElectricMotor IfcEngine IfcEvaporativeCooler IfcEvaporator IfcHumidifier IfcMotorConnection IfcSolarDevice IfcTransformer IfcTubeBundle
IfcDistributionControlElement: IfcSensor IfcActuator IfcAlarm IfcController IfcFlowInstrument IfcProtectiveDeviceTrippingUnit IfcUnitaryControlElement
IfcTypeProduct: IfcDoorStyle IfcWindowStyle
IfcBuildingElementType: IfcDoorType IfcWindowType IfcRoofType IfcStairType IfcRampType IfcRampFlightType IfcFootingType IfcPileType IfcShadingDeviceType IfcChimneyType
IfcRelAssociates: IfcRelAssociatesConstraint
IfcStructuralAction: IfcStructuralCurveAction IfcStructuralSurfaceAction
IfcStructuralCurveAction: IfcStructuralLinearAction
IfcStructuralSurfaceAction: IfcStructuralPlanarAction
IfcStructuralReaction: IfcStructuralCurveReaction IfcStructuralSurfaceReaction
IfcPropertySetDefinition: IfcPreDefinedPropertySet
IfcPreDefinedPropertySet: IfcDoorLiningProperties IfcDoorPanelProperties IfcPermeableCoveringProperties IfcReinforcementDefinitionProperties IfcWindowLiningProperties IfcWindowPanelProperties
IfcPropertySetDefinition: IfcQuantitySet
IfcQuantitySet: IfcElementQuantity
IfcPropertyAbstraction: IfcProperty
IfcMaterialDefinition: IfcMaterial IfcMaterialLayer IfcMaterialLayerSet IfcMaterialConstituent IfcMaterialConstituentSet IfcMaterialProfile IfcMaterialProfileSet
IfcMaterialUsageDefinition: IfcMaterialLayerSetUsage IfcMaterialProfileSetUsage
IfcConversionBasedUnit: IfcConversionBasedUnitWithOffset";

        /// <summary>Builds the express types of a schema, each with the class its entities are made of.</summary>
        public static ExpressMetaData Build(IfcSchemaVersion version)
        {
            var ns = version == IfcSchemaVersion.Ifc2X3 ? "Xbim.Ifc2x3." : "Xbim.Ifc4.";
            var classes = typeof(Entity).Assembly.GetTypes()
                .Where(t => t.Namespace != null && t.Namespace.StartsWith(ns) && typeof(Entity).IsAssignableFrom(t))
                .ToDictionary(t => t.Name);
            var supers = new Dictionary<string, string>();
            var order = new List<string>();
            foreach (var line in (Common + (version == IfcSchemaVersion.Ifc2X3 ? Ifc2X3 : Ifc4)).Split('\n'))
            {
                int colon = line.IndexOf(':');
                if (colon < 0) { continue; }
                var super = line.Substring(0, colon).Trim();
                foreach (var name in line.Substring(colon + 1).Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries))
                {
                    if (!supers.ContainsKey(name)) { order.Add(name); }
                    supers[name] = super.Length == 0 ? null : super;
                }
            }
            var metadata = new ExpressMetaData();
            var types = new Dictionary<string, ExpressType>();
            ExpressType Make(string name)
            {
                if (types.TryGetValue(name, out var made)) { return made; }
                var super = supers[name] == null ? null : Make(supers[name]);
                // Where the entities' assembly has no class of that short name, a class is made at
                // run time directly under the schema namespace. For example, IfcSlabStandardCase
                // becomes Xbim.Ifc4.IfcSlabStandardCase, derived from
                // Xbim.Ifc4.SharedBldgElements.IfcSlab. xBIM instead ships compiled classes in
                // per-resource namespaces such as Xbim.Ifc4.SharedBldgElements.
                var type = new ExpressType(name, classes.TryGetValue(name, out Type t) ? t : Subclass(ns + name, super?.Type ?? typeof(Entity)), super);
                metadata.Add(types[name] = type);
                return type;
            }
            order.ForEach(n => Make(n));
            return metadata;
        }

        private static readonly ModuleBuilder Module = AssemblyBuilder.DefineDynamicAssembly(new AssemblyName("Xbim.MadeTypes"), AssemblyBuilderAccess.Run).DefineDynamicModule("Xbim.MadeTypes");
        private static readonly Dictionary<string, Type> Made = new Dictionary<string, Type>();

        /// <summary>The class of an express type without one of its own: a subclass of its supertype's class, made once per name.</summary>
        private static Type Subclass(string fullName, Type parent)
        {
            lock (Made)
            {
                // A made class adds no members and implements no interface of its own, so it
                // offers only what its supertype's class offers; in xBIM each entity class
                // implements its own interface, such as IIfcSlabStandardCase.
                return Made.TryGetValue(fullName, out var made) ? made : Made[fullName] = Module.DefineType(fullName, TypeAttributes.Public, parent).CreateType();
            }
        }
    }
}
