/*
 * Static helpers for horizontal XZ-plane vector math that ignore y, plus conversions between a
 * direction and a yaw in degrees where 0 points along +z and 90 along +x. Normalising helpers
 * return vectors no longer than NORMALIZE_LIMIT untouched instead of dividing by near zero.
 */
using UnityEngine;

//Vector3 工具类
public static class Vector3B
{
	public const float NORMALIZE_LIMIT = 1e-12f;
	
	//忽略y值的2D空间的SQ长度
	public static float HSqrMagnitude(Vector3 d)
	{
		return d.x * d.x + d.z * d.z;
	}
	
	//忽略y值的2D空间的SQ距离
	public static float HSqrDistance(Vector3 a, Vector3 b)
	{
		return (b.x - a.x) * (b.x - a.x) + (b.z - a.z) * (b.z - a.z);
	}
	
	//忽略y值的2D空间的长度
	public static float HMagnitude(Vector3 d)
	{
		return Mathf.Sqrt(d.x * d.x + d.z * d.z);
	}
	
	//忽略y值的2D空间的距离
	public static float HDistance(Vector3 a, Vector3 b)
	{
		return Mathf.Sqrt((b.x - a.x) * (b.x - a.x) 
			+ (b.z - a.z) * (b.z - a.z));
	}
	
	//忽略y值的2D空间是否相等
	public static bool HEquals(Vector3 a, Vector3 b)
	{
		return a.x == b.x && a.z == b.z;
	}
	
	//方向转3D欧拉y值(水平有向角度)
	public static float EulerY(Vector3 d)
    {
	    // (1,0,0) gives 90 and (0,0,-1) gives 180; results lie between -180 and 180.
	    return Mathf.Atan2(d.x, d.z) * Mathf.Rad2Deg;
    }
    
    //a->b方向的3D欧拉y值
    public static float EulerY(Vector3 a, Vector3 b)
    {
	    return Mathf.Atan2(b.x - a.x, b.z - a.z) * Mathf.Rad2Deg;
    }
    
    //方向转3D欧拉y值(水平有向角度)，重载方法，带当前y欧拉值缺省(当方向失效时)
	public static float EulerY(Vector3 d, float curEulerY, 
		float minMagnitude = 0.00001f)
    {
    	//方向失效，返回缺省
    	if(HSqrMagnitude(d) <= minMagnitude * minMagnitude)
    		return curEulerY;
    	
    	//方向转3D欧拉y值(水平有向角度)
	    return EulerY(d);
    }
    
    //a->b方向的3D欧拉y值，重载方法，带当前y欧拉值缺省(当方向失效时)
    public static float EulerY(Vector3 a, Vector3 b, float curEulerY,
		float minMagnitude = 0.00001f)
    {
    	Vector3 d = b - a;
    	//方向失效，返回缺省
    	if(HSqrMagnitude(d) <= minMagnitude * minMagnitude)
    		return curEulerY;
    	
    	//方向转3D欧拉y值(水平有向角度)
	    return EulerY(d);
    }
    
    //根据3D欧拉y值创建一个朝向向量
    public static Vector3 EulerYVector(float eulerY)
    {
    	return new Vector3(Mathf.Sin(eulerY * Mathf.Deg2Rad), 0f, Mathf.Cos(eulerY * Mathf.Deg2Rad));
    }
    
    //根据3D欧拉y值创建一个朝向四元数
    public static Quaternion EulerYQuaternion(float eulerY)
    {
    	// Rotation about y built from half-angle sine and cosine; 180 gives (0,1,0,0).
    	return new Quaternion(0f, Mathf.Sin(eulerY/2 * Mathf.Deg2Rad), 0f, Mathf.Cos(eulerY/2 * Mathf.Deg2Rad));
    }
    	
	//水平方向归一化
	public static Vector3 HNormalized(Vector3 a)
	{
		float magnitude = HMagnitude(a);
		// Near-zero input comes back unchanged, keeping its y, while the normal path zeroes y.
		if(magnitude <= NORMALIZE_LIMIT)
			return a;
		return new Vector3(a.x / magnitude, 0f, a.z / magnitude);
	}
	
	//水平方向归一化, 保留y值
	public static Vector3 HNormalizedKeepY(Vector3 a)
	{
		float magnitude = HMagnitude(a);
		if(magnitude <= NORMALIZE_LIMIT)
			return a;
		return new Vector3(a.x / magnitude, a.y, a.z / magnitude);
	}

	//水平方向归一化
	public static void HNormalize(ref Vector3 a)
	{
		float magnitude = HMagnitude(a);
		
		// y is cleared even when the vector is too short to normalise.
		a.y = 0f;
		
		if(magnitude <= NORMALIZE_LIMIT)
			return;

		a.x /= magnitude;
		a.z /= magnitude;
	}
	
	//水平方向归一化, 保留y值
	public static void HNormalizeKeepY(ref Vector3 a)
	{
		float magnitude = HMagnitude(a);
		
		if(magnitude <= NORMALIZE_LIMIT)
			return;
		
		a.x /= magnitude;
		a.z /= magnitude;
	}
	
	//忽略y值的点乘
	public static float HDotProduct(Vector3 a, Vector3 b)
	{
		return a.x * b.x + a.z * b.z;
	}
	
	//忽略y值的叉乘(有向)
	public static float HCrossProduct(Vector3 a, Vector3 b)
	{
		// Positive when b lies clockwise of a seen from above: a = +z and b = +x give 1.
		return a.z * b.x - a.x * b.z;
	}
	
	//取绝对值
	public static Vector3 Abs(Vector3 a)
	{
		return new Vector3(Mathf.Abs(a.x), Mathf.Abs(a.y), Mathf.Abs(a.z));
	}
	
	//相对于其他向量, 是否坐标都小
	public static bool LE(Vector3 a, Vector3 b)
	{
		// True only when every component of a is at most the matching one in b.
		return a.x <= b.x && a.y <= b.y && a.z <= b.z;
	}
}
