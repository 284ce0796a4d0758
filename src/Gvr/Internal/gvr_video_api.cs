/*
 * Declares internal Gvr enums for a feature id, property types and recenter flags. It also
 * declares a headset provider interface whose Try methods return a bool and write their result
 * through a ref parameter.
 */
using System;
using FFmpeg.AutoGen;
using Gvr.Internal;
using UnityEngine;

namespace Gvr.Internal
{
	internal enum gvr_feature
	{
		HeadPose6dof = 3
	}

	internal enum gvr_property_type
	{
		TrackingFloorHeight = 1,
		/// <summary>
		/// The members after TrackingFloorHeight count up from 1, so they take the values 2 to 5.
		/// </summary>
		RecenterTransform,
		SafetyRegion,
		SafetyCylinderInnerRadius,
		SafetyCylinderOuterRadius
	}

	[Flags]
	internal enum gvr_recenter_flags
	{
		None = 0
	}

	internal interface IHeadsetProvider
	{
		bool SupportsPositionalTracking { get; }

		void PollEventState(ref HeadsetState outState);

		bool TryGetFloorHeight(ref float floorHeight);

		bool TryGetRecenterTransform(ref Vector3 position, ref Quaternion rotation);

		bool TryGetSafetyRegionType(ref GvrSafetyRegionType safetyType);

		bool TryGetSafetyCylinderInnerRadius(ref float innerRadius);

		bool TryGetSafetyCylinderOuterRadius(ref float outerRadius);
	}
}
