/*
 * Produces random values that stay constant during each time step of length freq by reseeding
 * Unity's global Random from a per-instance seed plus the current step index. The static Update
 * has to be called every frame to advance the shared scaled and unscaled counters. Lerp smooths
 * from the previous step's value to the current one.
 */
using UnityEngine;

public class Randomizer
{
    float seed;
    float freq;  
    float lastVal;
    float nextVal;
    bool useNegative = true;
    bool ignoreTimeScale;

    static float timeCounter;
    static float independentTimeCounter;
    static float lastTime;

	public Randomizer() {}

    /// <summary>
    /// ランダマイザーの初期化ハンドルです。
    /// </summary>
    /// <param name="f">　どのくらいの間隔で結果を返すかを指定して下さい。</param>
    public void Init(float f){
        Init (f, true, false);
    }

    /// <summary>
    /// ランダマイザーの初期化ハンドルです。
    /// </summary>
    /// <param name="f">　どのくらいの間隔で結果を返すかを指定して下さい。</param>
    /// <param name="negative">マイナスの値を返してよければtrue, その他はfalseを指定してください。</param>
    public void Init(float f, bool negative, bool ignore_time_scale = false){
        freq = f; 
        useNegative = negative;
        // The int overload of Random.Range returns 0 to 99; it is stored as a float.
        seed = UnityEngine.Random.Range (0, 100);
        ignoreTimeScale = ignore_time_scale;
    }

	void Seed(){
        // With seed 42, freq 0.5 and a counter of 1.7, floor(3.4) is 3, so InitState(45) gives the
        // same values until the counter reaches 2.0. This also resets Unity's shared Random state
        // for other callers.
        UnityEngine.Random.InitState((int)(seed+Mathf.Floor((ignoreTimeScale ? independentTimeCounter : timeCounter)/freq)));
    }

    public float Rand(){
        if(useNegative){
            return Random.Range (-1f, 1f);
        } else {
            return Random.value;
        }
    }

    public float Value(){
		Seed ();
        return Rand ();
    }

    public float Lerp(){
        float val = this.Value();
        if (val != nextVal){
            lastVal = nextVal;
            nextVal = val;
        }
        // Repeat divided by freq gives the position within the current step from 0 to 1, eased by
        // SmoothStep from the last value to the new one.
        return Mathf.SmoothStep(lastVal,nextVal,Mathf.Repeat((ignoreTimeScale ? independentTimeCounter : timeCounter),freq)*(1/freq));
    }

	public static void Update (){
        float frameTime = Time.realtimeSinceStartup - lastTime;
        lastTime = Time.realtimeSinceStartup;
        Randomizer.timeCounter += Time.deltaTime;
        // timeCounter follows the time scale; independentTimeCounter uses real elapsed time and
        // keeps running when the time scale is 0.
        Randomizer.independentTimeCounter += frameTime;
	}
}
