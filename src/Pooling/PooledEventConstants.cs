/*
 * Compile-time pool sizes for pooled events, grouped by game system. Many sizes derive from
 * kExpectedUsers (8) and kExpectedUnitsPerUser (300), or alias another constant, so changing a
 * base value resizes every pool built on it; the rest are fixed literals. Because these are const,
 * other assemblies embed the values when they are compiled and must be rebuilt to see a change.
 */
using System.Runtime.CompilerServices;

namespace Carbon.Core.Pooling
{
	/// <summary>
	/// The "Expected" variables are what we currently use to estimate our pool sizes.
	/// These may change and should be the place that we modify all the sizes if we ever need to change.
	/// </summary>
	public static class PooledEventConstants
	{
		public const int kDefaultPoolSize = 10;
		public const int kDefaultPoolGrowthAmount = 10;
		/// <summary>
		/// 8 * 2 + 1 = 17. C# constants may use ones declared further down, such as kExpectedUsers
		/// here.
		/// </summary>
		public const int kSimTickStartEventPoolSize = kExpectedUsers * 2 + 1;
		public const int kSimLifetimeStageEventPoolSize = 2;
		public const int kGameStartEventPoolSize = 2;
		public const int kGameOverEventPoolSize = 2;
		/// <summary>
		/// Aliases kGameOverEventPoolSize, so it is 2 and follows any change to that value.
		/// </summary>
		public const int kBuffRequestsProcessedEventPoolSize = kGameOverEventPoolSize;

		public const int kExpectedUsers = 8; //playercount
		public const int kExpectedUnitsPerUser = 300; //upper estimate
		public const int kExpectedScriptEvents = 300;
		public const int kExpectedScriptMemoryUsageEvents = 10;
		/// <summary>
		/// 8 * 300 = 2400, the base for the unit-scaled pools below.
		/// </summary>
		public const int kExpectedTotalUnitCount = kExpectedUsers * kExpectedUnitsPerUser;

		public const int kExpectedHarvestersPerPlayer = 50;

		/// <summary>
		/// Each of the three ability order pools is 2400.
		/// </summary>
		public const int kAbilityOrderTransitionPoolSize = kExpectedTotalUnitCount;
		public const int kAbilityOrderQueueClearedEventPoolSize = kExpectedTotalUnitCount;
		public const int kAbilityOrdersExecutionStateChangedEventPoolSize = kExpectedTotalUnitCount;
		public const int kCasterFaceTargetEventPoolSize = 200;
		public const int kModifyAbilityCollectionRequestEventPoolSize = 5;
		public const int kAbilityCreatedEventPoolSize = 10000; // upper estimate based on things like stage abilities
		/// <summary>
		/// Tied to kCasterFaceTargetEventPoolSize, so it is 200.
		/// </summary>
		public const int kAbilityCastedEventPoolSize = kCasterFaceTargetEventPoolSize;
		public const int kGroupAbilityStateTransitionEventPoolSize = 30; // could get bigger if groups get bigger
		public const int kAbilityAutocastToggledEventPoolSize = 50;

		public const int kJumpRequestedEventPoolSize = 100;
		/// <summary>
		/// The launch, apex, landed and completed pools all track kJumpRequestedEventPoolSize,
		/// which is 100.
		/// </summary>
		public const int kJumpLaunchedEventPoolSize = kJumpRequestedEventPoolSize;
		public const int kJumpApexReachedEventPoolSize = kJumpRequestedEventPoolSize;
		public const int kJumpLandedEventPoolSize = kJumpRequestedEventPoolSize;
		public const int kJumpCompletedEventPoolSize = kJumpRequestedEventPoolSize;

		public const int kEntityLifetimeStageEventsPoolSize = 1000; // upper estimate since it can happen multiple times per entity
		/// <summary>
		/// 2400, shared by the entity initialization, deletion, death and suspension pools, and
		/// reused by the transform, weapon and pathfinding pools.
		/// </summary>
		public const int kEntityCreatedEventPoolSize = kExpectedTotalUnitCount; // upper bounds
		public const int kEntityStartInitializationEventPoolSize = kEntityCreatedEventPoolSize;
		public const int kEntityInitializationCompleteEventPoolSize = kEntityCreatedEventPoolSize;
		public const int kEntityDeletedEventPoolSize = kEntityCreatedEventPoolSize;
		public const int kDeathComponentAttachedEventPoolSize = kEntityCreatedEventPoolSize;
		public const int kEntitiesKilledEventPoolSize = 2;
		public const int kEntitySuspensionStateChangedEventPoolSize = kEntityCreatedEventPoolSize;

		public const int kTransformCreatedEventPoolSize = kEntityCreatedEventPoolSize;
		/// <summary>
		/// Position and orientation pools are fixed at 1200 instead of following the unit count.
		/// </summary>
		public const int kPositionChangedEventPoolSize = 1200;
		public const int kOrientationChangedEventPoolSize = 1200;
		public const int kTransformParentChangedEventPoolSize = kEntityCreatedEventPoolSize;
		public const int kEntitiesMovedEventPoolSize = 20;

		public const int kVitalTransactionCreatedEventPoolSize = 200;
		public const int kTransactionAppliedEventPoolSize = 1000; // most of the time will be used by harvest tax events
		public const int kTransactionSkippedEvent = 100;

		public const int kInventoryMinimumAmountChangedEventPoolSize = 100;
		public const int kInventoryTransactionHandlingModeChangedEventPoolSize = 100;
		public const int kInventoryActiveCapChangedEventPoolSize = 50;
		public const int kInventoryTierChangedEventPoolSize = 10;

		/// <summary>
		/// 8 * 15 = 120.
		/// </summary>
		public const int kCommanderRelationChangedEventPoolSize = kExpectedUsers * 15;
		/// <summary>
		/// A literal 2400, equal to kExpectedTotalUnitCount with the current values but not tied to
		/// it.
		/// </summary>
		public const int kCommanderOwnershipChangedEventPoolSize = 2400;
		/// <summary>
		/// 2 * 8 = 16; the quit and slot assignment pools below are 8 each.
		/// </summary>
		public const int kCommanderEliminatedEventPoolSize = 2 * kExpectedUsers;
		public const int kCommanderQuitEventPoolSize = kExpectedUsers;
		public const int kCommanderSlotAssignedEventPoolSize = kExpectedUsers;
		public const int kTeamOwnershipChangedEventPoolSize = 12;

		/// <summary>
		/// 2400 + 200 = 2600, also used for target nomination changes.
		/// </summary>
		public const int kTargetsComponentAttachedEventPoolSize = kExpectedTotalUnitCount + 200;
		public const int kTargetNominationChangedEventPoolSize = kTargetsComponentAttachedEventPoolSize;

		/// <summary>
		/// 2400. The weapon component, equipped, toggled, cycle completed and target changed pools
		/// all chain from this value.
		/// </summary>
		public const int kWeaponEntityArrayComponentAttachedEventPoolSize = kEntityCreatedEventPoolSize; // we won't always get a weapon array (definitely not stages), but this is our upper estimate
		public const int kWeaponComponentAttachedEventPoolSize = kWeaponEntityArrayComponentAttachedEventPoolSize; // but this should be one to one
		public const int kWeaponEquippedEventPoolSize = kWeaponComponentAttachedEventPoolSize;
		public const int kWeaponToggledEventPoolSize = kWeaponComponentAttachedEventPoolSize;
		public const int kWeaponCycleCompletedEventPoolSize = kWeaponComponentAttachedEventPoolSize;
		public const int kGroupWeaponTriggersEventPoolSize = 30;
		public const int kWeaponTargetChangedEventPoolSize = kWeaponComponentAttachedEventPoolSize;

		public const int kProjectileCreatedEventPoolSize = 200;
		/// <summary>
		/// 200 / 2 = 100, shared by the arrival and detonation pools; target changes use the full
		/// 200.
		/// </summary>
		public const int kProjectileCollidedEventPoolSize = kProjectileCreatedEventPoolSize / 2;
		public const int kProjectileArrivedEventPoolSize = kProjectileCollidedEventPoolSize;
		public const int kProjectileTargetChangedEventPoolSize = kProjectileCreatedEventPoolSize;
		public const int kDetonateProjectileEventPoolSize = kProjectileCollidedEventPoolSize;

		public const int kTransitionPowerUpManagerEventPoolSize = 4;
		public const int kTransitionPowerUpEventPoolSize = 10;

		/// <summary>
		/// 8 + 2 = 10, reused for AI target ability tracking.
		/// </summary>
		public const int kAIGroupSize = kExpectedUsers + 2;
		public const int kAITargetAbilityTrackingSize = kAIGroupSize;

		public const int kHitEventPoolSize = 10; // total output of how many possible HitEvents are 1 event for every Hit in your HitsCollection
		/// <summary>
		/// Follows kHitEventPoolSize, so it is 10.
		/// </summary>
		public const int kWeaponHitRecordsEventPoolSize = kHitEventPoolSize;

		/// <summary>
		/// Integer division: 2400 / 48 = 50, and any remainder would be truncated.
		/// </summary>
		public const int kTechTreeComponentAttachedEventPoolSize = kExpectedTotalUnitCount / 48;
		public const int kTechModifiedEventPoolSize = 150;
		public const int kEntityUpdateConstructionEventPoolSize = 150;

		public const int kPathfindingModifiedEventPoolSize = kEntityCreatedEventPoolSize;

		public const int kUpdateObjectivePoolSize = 20;
		/// <summary>
		/// The removal, timer and progress pools are one per expected user, 8 each.
		/// </summary>
		public const int kRemoveObjectivePoolSize = kExpectedUsers;
		public const int kUpdateMissionTimerPoolSize = kExpectedUsers;
		public const int kUpdateMissionProgressPoolSize = kExpectedUsers;

		public const int kAssignRallyPointEventPoolSize = 20;

		public const int kEntityProducedEventPoolSize = 200;
		public const int kProductionProgressUpdatedEventPoolSize = 300;
		public const int kProductionCancelledEventPoolSize = 8;
		public const int kProductionItemMovedEvent = 20;
		public const int kProductionStartedEventPoolSize = 20;
		public const int kProductionFinishedEventPoolSize = 20;
		public const int kEntityAddToProductionQueueEventPoolSize = 40;

		public const int kEntityModeTransitionEventPoolSize = 300;
		/// <summary>
		/// Matches mode transitions, so it is 300.
		/// </summary>
		public const int kEntityModeComponentAddedPoolSize = kEntityModeTransitionEventPoolSize;

		public const int kUpdatePowerGridViewEventPoolSize = 90;
		/// <summary>
		/// 90 + 10 = 100.
		/// </summary>
		public const int kPowerGridViewEventPoolSize = kUpdatePowerGridViewEventPoolSize + 10; // some entities won't have power grids

		/// <summary>
		/// 2400 / 8 = 300, and the component pool below is 300 / 6 = 50. With 7 users it would be
		/// 2100 / 8 = 262 and 262 / 6 = 43, both truncated.
		/// </summary>
		public const int kSyncAnchorGridLayerEventPoolSize = kExpectedTotalUnitCount / 8;
		public const int kSyncAnchorGridComponentEventPoolSize = kSyncAnchorGridLayerEventPoolSize / 6;

		/// <summary>
		/// 8 + 2 = 10, also used for original owner assignment.
		/// </summary>
		public const int kCapturableAuthoritativeCommanderChangedEventPoolSize = kExpectedUsers + 2;
		public const int kCapturableOriginalOwnerAssignedEventPoolSize = kCapturableAuthoritativeCommanderChangedEventPoolSize;
		public const int kUpdateCaptureProgressEventPoolSize = 40;
		public const int kCapturableStateTransitionPoolSize = 50;
		public const int kCapturableEventPoolSize = 50;

		public const int kStatusEffectEventPoolSize = 200;
		public const int kStatusEffectTriggerEventPoolSize = 200; // artificial upper estimate
		/// <summary>
		/// The map ping, debug info, team colors and NIS pools are each 8 + 2 = 10.
		/// </summary>
		public const int kMapPingRequestEventPoolSize = kExpectedUsers + 2;
		public const int kDebugInfoEventPoolSize = kExpectedUsers + 2;
		public const int kObserversUpdatedEventPoolSize = 50;
		public const int kModifyTagsRequestEventPoolSize = 30;
		public const int kToggleTeamColorsEventPoolSize = kExpectedUsers + 2;
		public const int kNISEventPoolSize = kExpectedUsers + 2;

		public const int kHeatMapCreatedEventPoolSize = 64; // artificial upper estimate
		/// <summary>
		/// Follows kHeatMapCreatedEventPoolSize, so it is 64.
		/// </summary>
		public const int kHeatMapUpdatedEventPoolSize = kHeatMapCreatedEventPoolSize;

		public const int kRangeIndicatorToggleRequestEvent = 2;

		/// <summary>
		/// Both this pool and the inventory value pool are 2400 / 48 = 50.
		/// </summary>
		public const int kAttachmentEventPoolSize = kExpectedTotalUnitCount / 48;
		public const int kSetInventoryValueEventPoolSize = kExpectedTotalUnitCount / 48;
	}
}
