/*
 * Drives the flow meter's screen animation from the simulation. Initialize binds the entity and
 * finds the heap-scaler and scan-graphic children by name. After that, each RenderUpdate fires the
 * scan trigger whenever the entity's scanned-item total has grown. Initialize must run before
 * RenderUpdate, because until then the entity is null and updates do nothing.
 */
using Calrero.FlowMeter;
using Mafi.Core.Entities.Static.Layout;
using Mafi.Unity.Entities;
using Mafi.Unity.Entities.Static;
using Mafi.Core;
using UnityEngine;
using Mafi;

namespace Calrero.Unity
{
    public class FlowMeterView : StaticEntityMb, IEntityMbWithRenderUpdate
    {
        private FlowMeterEntity _entity;
        private Transform _heapScalerTransform;
        /// <summary>
        /// Holds the last total the animation has reacted to. Initialize seeds it from the entity,
        /// so items scanned before the view existed do not fire a scan.
        /// </summary>
        private long _previousTotal = 0;
        private Animator _screenAnimator;
        
        public void Initialize(FlowMeterEntity entity)
        {
            base.Initialize(entity);
            _entity = entity;
            
            // --- Dynamické hledání komponent podle jména ---
            Transform[] allChildren = gameObject.GetComponentsInChildren<Transform>(true);
            Transform foundScreenTransform = null;
            
            foreach (var child in allChildren)
            {
                // Names must match exactly. If several children share a name, the last one visited
                // wins, because each match overwrites the earlier one.
                if (child.name == "CanvasHeapScaler") 
                {
                    _heapScalerTransform = child;
                }
                else if (child.name == "ImageScanGraphic")
                {
                    foundScreenTransform = child;
                }
            }
            
            if (_heapScalerTransform == null)
            {
                Mafi.Log.Warning("FlowMeterView: Could not find 'CanvasHeapScaler' ANYWHERE in the Prefab hierarchy!");
            }
            
            if (foundScreenTransform != null)
            {
                _screenAnimator = foundScreenTransform.GetComponent<Animator>();
                if (_screenAnimator == null)
                {
                    Mafi.Log.Warning("FlowMeterView: Found 'ImageScanGraphic', but it does NOT have an Animator component attached!");
                }
            }
            else
            {
                Mafi.Log.Warning("FlowMeterView: Could not find 'ImageScanGraphic' ANYWHERE in the Prefab hierarchy!");
            }
            
            _previousTotal = _entity.TotalItemsScanned;
            Mafi.Log.Info("SUCCESS: FlowMeterView Production Animation Initialized!");
        }

        public void RenderUpdate(Mafi.Core.GameTime time)
        {
            // While the game is paused, nothing here runs and _previousTotal is not advanced. The
            // first unpaused frame then compares against the value stored before the pause.
            if (!time.IsGamePaused && _entity != null && _screenAnimator != null)
            {
                _screenAnimator.speed = time.GameSpeedMult;
                
                long currentTotal = _entity.TotalItemsScanned;
                
                // Pokud celkový počet zkenovaných entit (surovin) přeskočil
                if (currentTotal > _previousTotal)
                {
                    _screenAnimator.SetTrigger("DoScan");
                    _previousTotal = currentTotal;
                }
            }
        }
    }
}
