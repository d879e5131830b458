/*
 * Checks two effect components on the host's clock: AutoDestroy removes its object after its
 * delay, and CachedEffect turns its inactive children back on at the first step and removes its
 * object after its duration.
 */
using UnityEngine;
using Xunit;

public class EffectTests
{
	[Fact]
	public void AutoDestroyRemovesTheObjectAfterItsDelay()
	{
		EngineHost.Reset();
		GameObject effect = null;
		EngineHost.Build(() =>
		{
			effect = new GameObject("effect");
			effect.AddComponent<AutoDestroy>().delayDestroyTime = 0.5f;
		});
		EngineHost.Run(0.4f);
		Assert.True(effect != null);
		// 0.4 + 0.2 = 0.6 s passes the 0.5 s delay, so Unity's == reads the destroyed object as
		// null.
		EngineHost.Run(0.2f);
		Assert.True(effect == null);
	}

	[Fact]
	public void CachedEffectReactivatesItsChildrenAndEndsAfterItsDuration()
	{
		EngineHost.Reset();
		GameObject effect = null, child = null;
		EngineHost.Build(() =>
		{
			effect = new GameObject("effect");
			child = new GameObject("spark");
			child.transform.parent = effect.transform;
			child.active = false;
			effect.AddComponent<CachedEffect>().duration = 0.3f;
		});
		EngineHost.Step();
		Assert.True(child.active);
		EngineHost.Run(0.2f);
		Assert.True(effect != null);
		EngineHost.Run(0.2f);
		Assert.True(effect == null);
	}
}
