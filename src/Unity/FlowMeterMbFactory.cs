/*
 * Builds the Unity-side object for each FlowMeterEntity by creating its 3D model from the entity's
 * prototype, attaching a FlowMeterView to that model and binding the view to the simulation entity
 * before returning it.
 */
using Mafi;
using Mafi.Core.Entities.Static.Layout;
using Mafi.Unity.Entities;
using Calrero.FlowMeter;
using UnityEngine;

namespace Calrero.Unity
{
    [GlobalDependency(RegistrationMode.AsEverything)]
    public class FlowMeterMbFactory : IEntityMbFactory<FlowMeterEntity>
    {
        private readonly ProtoModelFactory m_modelFactory;

        public FlowMeterMbFactory(ProtoModelFactory modelFactory)
        {
            m_modelFactory = modelFactory;
        }

        public EntityMb Create(FlowMeterEntity flowmeterEntity)
        {
            // Vytvoříme 3D model Flowmeteru
            GameObject modelGo = m_modelFactory.CreateModelFor<LayoutEntityProto>(flowmeterEntity.Prototype);
            
            // Přidáme na model náš Unity skript FlowMeterView
            FlowMeterView flowmeterView = modelGo.AddComponent<FlowMeterView>();
            
            // Propojíme vizualizaci s reálnou Simulační entitou (Enginu)
            flowmeterView.Initialize(flowmeterEntity);
            
            // The returned EntityMb is the component added to the new model, so the model
            // GameObject is reached through this view.
            return flowmeterView;
        }
    }
}
