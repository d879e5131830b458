/*
 * Runs the pre-battle countdown on a GUI texture. playAnim stores the BattleMain and starts a
 * coroutine that shows textureList[2], [1] and [0] one second apart, replaying countDownSec each
 * time, then shows textureList[3], plays battleStart and the start sound. textureList needs at
 * least four entries.
 */
using UnityEngine;
using System.Collections;

public class BattleStart : MonoBehaviour {
	BattleMain battleMain;
	
	public Texture2D[] textureList;
	
	public void onSecond3(){
		guiTexture.texture = textureList[2];
		playCountDownAnim();
	}
	
	public void onSecond2(){
		guiTexture.texture = textureList[1];
		playCountDownAnim();
	}
	
	public void onSecond1(){
		guiTexture.texture = textureList[0];
		playCountDownAnim();
	}
	
	public void onStartBattle(){
		guiTexture.texture = textureList[3];
		animation.Stop();
		animation.Play("battleStart");
		
		if (battleMain != null) battleMain.playSoundOneShot(battleMain.battleStartSound);
	}
	
	void playCountDownAnim(){
		animation.Stop();
		animation.Play("countDownSec");
	}
	
	public void playAnim(BattleMain battleMain){
		this.battleMain = battleMain;
		StartCoroutine(anim());
	}

	IEnumerator anim(){
		onSecond3();
		yield return new WaitForSeconds(1);
		onSecond2();
		yield return new WaitForSeconds(1);
		onSecond1();
		yield return new WaitForSeconds(1);
		onStartBattle();
	}
}
