/// <summary>
/// Plain data that Unity serializes inside InvItemInfo.immediateEffects; every field defaults to
/// zero or false.
/// </summary>
[System.Serializable]
public class ImmediateEffect
{
	public int hpChange = 0;
	public int hpChangePerMax = 0;
	public int mpChange = 0;
	public int mpChangePerMax = 0;
	public bool raiseDead = false;
	public int cleanBuffLevel = 0;
}
