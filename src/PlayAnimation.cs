/*
 * Starts one LeanTween animation on this object's RectTransform: a move, alpha fade, scale or
 * rotation, set in the Inspector. The tween plays once, loops with a restart, or ping-pongs. Start
 * caches the RectTransform and calls playAnimate, which picks one of three near-identical methods
 * by loop mode. Each of those switches on the animation type and sets ease and delay the same way.
 * Move targets come from the current local position plus an offset, and scale targets from the
 * current local scale times a factor, both read at call time. So calling playAnimate again later
 * builds on wherever the object then stands.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// RequireComponent makes sure the RectTransform that Start and CalcDistance fetch exists on this
/// object.
/// </summary>
[RequireComponent (typeof(RectTransform))]
public class PlayAnimation : MonoBehaviour {
	// 移動 : AnimationType.Translate
	//	✰ FadeType =>
	//		Up    : 向上漂移
	//		Right : 向右漂移
	// - fDistance : 位移距離
	// 
	// 淡入 : AnimationType.Fade
	//	✰ FadeType => 無
	// - fValue    : 淡入或淡出的比例
	//
	// 縮放 : AnimationType.Scale
	//	✰ FadeType => 無
	// - fSize     : 縮放的比例
	//
	// 旋轉 : AnimationType.Rotate
	//	✰ FadeType => 
	//		Up    : 繞著y軸原地轉
	//		Right : 繞著x軸原地轉
	//		Forward:繞著Z軸原地轉
	// - fAngle    : 繞著y軸旋轉的角度
	public enum AnimationType {
		/// <summary>
		/// None matches no case in the three play methods, so no tween starts.
		/// </summary>
		None, Translate, Fade, Scale, Rotate
	}

	// 移動方向
	public enum Direction {
		/// <summary>
		/// For a move, Forward animates the local z coordinate through moveZ.
		/// </summary>
		Up, Right, Forward
	}

	// 循環類型
	public enum LoopMode {
		/// <summary>
		/// playAnimate maps None to playAnimation, Normal to setLoopClamp and PingPong to
		/// setLoopPingPong.
		/// </summary>
		None		// 不循環
		, Normal	// 普通的循環      - e.g 1 -> 10, 1 -> 10, 1 ...etc
		, PingPong	// 往返的來回循環  - e.g 1 -> 10 -> 1 -> 10 -> 1 ...etc
	}

	/// <summary>
	/// Read on every call of the play methods, so changing it at runtime affects the next
	/// playAnimate.
	/// </summary>
	[SerializeField] private AnimationType m_animationType;		// 播放動畫類型

	// ↓↓↓↓↓↓↓ 普通 ↓↓↓↓↓↓↓
	[SerializeField] private LoopMode 		m_loopMode;			// 循環的類型
	[SerializeField] private LeanTweenType	m_easeType;			// 移動動畫類型
	/// <summary>
	/// Duration handed to every LeanTween call; with looping it is the length of each pass.
	/// </summary>
	[SerializeField] private float			m_fTime;			// 花費時間
	[SerializeField] private float			m_fDelay;           // 延遲播放時間
	/// <summary>
	/// A target alpha rather than a change: textAlpha and alpha tween the current alpha toward this
	/// value, so 0 fades out and 1 fades in.
	/// </summary>
	[SerializeField] private float			m_fValue;			// 淡入或淡出的比例
	[Header("Translate")]
	[SerializeField] private Direction		m_translateMode;	// 飄移動畫的方向
	/// <summary>
	/// Recomputed on each read by CalcDistance from the current local position, so it is an
	/// absolute target coordinate. With y at 100 and m_fDis at 50, moving up targets y = 150.
	/// </summary>
	private float m_fDistance 
	{ 
		get { return CalcDistance (m_translateMode, m_fDis); } 
		set {  m_fDistance = value; }
	}

	/// <summary>
	/// Offset added along the translate axis; a negative value moves down or left.
	/// </summary>
	[SerializeField] private float			m_fDis;				// 向上位移的距離
	[Header("Scale")]
	[SerializeField] private float			m_fSize;			// 縮放比例
	[Header("Rotate")]
	[SerializeField] private Direction		m_rotateMode;		// 旋轉動畫的方向
	/// <summary>
	/// Degrees handed to rotateAround, about whichever axis m_rotateMode selects.
	/// </summary>
	[SerializeField] private float			m_fAngle;			// 繞著Y軸旋轉的角度
	// ↑↑↑↑↑↑↑ 普通 ↑↑↑↑↑↑↑
	
	RectTransform rectTransform;
	/// <summary>
	/// The cached field must be set before any play method runs, since every tween call passes
	/// rectTransform as its target.
	/// </summary>
	private void Start()
	{
		rectTransform = GetComponent<RectTransform>();
		playAnimate();
	}

	/// <summary>
	/// Nothing here cancels tweens started by an earlier call, so calling it again adds another
	/// tween.
	/// </summary>
	public void playAnimate()
	{
		switch (m_loopMode) {
		case LoopMode.None: 	playAnimation ();		break; // 不循環
		case LoopMode.Normal: 	loopAnimation ();		break; // 循環
		case LoopMode.PingPong: loopPingPongAnimation (); break; // 往返的來回循環
		default : break;
		}
	}
		
	// 動畫循環撥放
	public void loopAnimation()
	{
		switch (m_animationType) {
		case AnimationType.Translate: 	//漂移動畫
			// setLoopClamp restarts each pass from the start value, so the object jumps back to
			// where it began and moves again.
			if(m_translateMode == Direction.Up)				LeanTween.moveY (rectTransform, m_fDistance,   m_fTime).setLoopClamp ().setEase (m_easeType).setDelay(m_fDelay);
			else if(m_translateMode == Direction.Right)		LeanTween.moveX (rectTransform, m_fDistance,   m_fTime).setLoopClamp ().setEase (m_easeType).setDelay(m_fDelay);
			else if(m_translateMode == Direction.Forward)	LeanTween.moveZ (rectTransform, m_fDistance,   m_fTime).setLoopClamp ().setEase (m_easeType).setDelay(m_fDelay);
			break;
		// Text targets use textAlpha, which changes the Text colour; any other object goes through
		// alpha on the RectTransform.
		case AnimationType.Fade: 
			if (GetComponent<Text> () != null)
			    LeanTween.textAlpha (rectTransform, m_fValue, m_fTime).setLoopClamp ().setEase (m_easeType).setDelay(m_fDelay);
            else
                LeanTween.alpha(rectTransform, m_fValue, m_fTime).setLoopClamp().setEase(m_easeType).setDelay(m_fDelay);

            break;                          //淡入動畫
		case AnimationType.Scale: 		//縮放動畫
			// The target is taken from the scale at call time, so a second call with m_fSize 2
			// starting from (2,2,2) aims at (4,4,4).
			Vector3 a = rectTransform.localScale;
			LeanTween.scale(rectTransform,a*m_fSize, m_fTime).setLoopClamp().setEase(m_easeType).setDelay(m_fDelay);
			break;
		case AnimationType.Rotate: 		//旋轉動畫
			// Each clamped pass turns by m_fAngle from the starting rotation, then snaps back and
			// turns again.
			if(m_rotateMode == Direction.Up) 			LeanTween.rotateAround (rectTransform, Vector3.up, 		m_fAngle, m_fTime).setLoopClamp().setEase(m_easeType).setDelay(m_fDelay);
			else if(m_rotateMode == Direction.Right) 	LeanTween.rotateAround (rectTransform, Vector3.right, 	m_fAngle, m_fTime).setLoopClamp().setEase(m_easeType).setDelay(m_fDelay);
			else if(m_rotateMode == Direction.Forward) 	LeanTween.rotateAround (rectTransform, Vector3.forward,	m_fAngle, m_fTime).setLoopClamp().setEase(m_easeType).setDelay(m_fDelay);
			break;
		default : break;
		}
	} 

	// 動畫平滑循環撥放
	public void loopPingPongAnimation()
	{
		switch (m_animationType) {
		case AnimationType.Translate: 	//漂移動畫
			// setLoopPingPong runs to the target and back, so with y at 100 and m_fDis at 50 the
			// object bobs between 100 and 150.
			if(m_translateMode == Direction.Up)				LeanTween.moveY (rectTransform, m_fDistance, 	m_fTime).setLoopPingPong ().setEase (m_easeType).setDelay(m_fDelay);
			else if(m_translateMode == Direction.Right)			LeanTween.moveX (rectTransform, m_fDistance, 	m_fTime).setLoopPingPong ().setEase (m_easeType).setDelay(m_fDelay);
			else if(m_translateMode == Direction.Forward) 	LeanTween.moveZ (rectTransform, m_fDistance, 	m_fTime).setLoopPingPong ().setEase (m_easeType).setDelay(m_fDelay);
			break;
		case AnimationType.Fade: 
			if (GetComponent<Text> () != null)
				LeanTween.textAlpha (rectTransform, m_fValue, m_fTime).setLoopPingPong ().setEase (m_easeType).setDelay(m_fDelay);
			else
				LeanTween.alpha (rectTransform, m_fValue, m_fTime).setLoopPingPong ().setEase (m_easeType).setDelay(m_fDelay);

			break;																//淡入動畫
		case AnimationType.Scale: 		//縮放動畫
			Vector3 a = rectTransform.localScale;
			// Pulses between the starting scale and m_fSize times it.
			LeanTween.scale(rectTransform,a*m_fSize, m_fTime).setLoopPingPong().setEase(m_easeType).setDelay(m_fDelay);
			break;
		case AnimationType.Rotate: 		//旋轉動畫
			if(m_rotateMode == Direction.Up) 			LeanTween.rotateAround (rectTransform, Vector3.up, 		m_fAngle, m_fTime).setLoopPingPong().setEase(m_easeType).setDelay(m_fDelay);
			else if(m_rotateMode == Direction.Right) 	LeanTween.rotateAround (rectTransform, Vector3.right, 	m_fAngle, m_fTime).setLoopPingPong().setEase(m_easeType).setDelay(m_fDelay);
			else if(m_rotateMode == Direction.Forward) 	LeanTween.rotateAround (rectTransform, Vector3.forward,	m_fAngle, m_fTime).setLoopPingPong().setEase(m_easeType).setDelay(m_fDelay);
			break;
		default : break;
		}
	} 

	// 動畫撥放
	public void playAnimation()
	{
		// A single pass with no loop setter: the tween ends at its target and the object stays
		// there.
		switch (m_animationType) {
		case AnimationType.Translate: 	//漂移動畫
			if(m_translateMode == Direction.Up)				LeanTween.moveY (rectTransform, m_fDistance,   m_fTime).setEase (m_easeType).setDelay(m_fDelay);
			else if(m_translateMode == Direction.Right)			LeanTween.moveX (rectTransform, m_fDistance,   m_fTime).setEase (m_easeType).setDelay(m_fDelay);
			else if(m_translateMode == Direction.Forward)	LeanTween.moveZ (rectTransform, m_fDistance,   m_fTime).setEase (m_easeType).setDelay(m_fDelay);
			break;
		case AnimationType.Fade: 
			if (GetComponent<Text> () != null)
				LeanTween.textAlpha (rectTransform, m_fValue, m_fTime).setEase (m_easeType).setDelay(m_fDelay);
			else
				LeanTween.alpha (rectTransform, m_fValue, m_fTime).setEase (m_easeType).setDelay(m_fDelay);

			break;                          //淡入動畫
		case AnimationType.Scale: 		//縮放動畫
			Vector3 c = rectTransform.localScale;
			LeanTween.scale(rectTransform,c*m_fSize, m_fTime).setEase(m_easeType).setDelay(m_fDelay);
			break;
		case AnimationType.Rotate: 		//旋轉動畫
			if(m_rotateMode == Direction.Up) 			LeanTween.rotateAround (rectTransform, Vector3.up, 		m_fAngle, m_fTime).setEase(m_easeType).setDelay(m_fDelay);
			else if(m_rotateMode == Direction.Right) 	LeanTween.rotateAround (rectTransform, Vector3.right, 	m_fAngle, m_fTime).setEase(m_easeType).setDelay(m_fDelay);
			else if(m_rotateMode == Direction.Forward) 	LeanTween.rotateAround (rectTransform, Vector3.forward,	m_fAngle, m_fTime).setEase(m_easeType).setDelay(m_fDelay);
			break;
		default : break;
		}
	} 
	// 計算需要位移的距離
	private float CalcDistance(Direction _dir, float _fDistance)
	{
		// Reads the local position on each call rather than using the cached field. For example,
		// Right with x at -20 and an offset of 30 returns 10.
		Vector3 localPos = GetComponent<RectTransform>().localPosition;
		switch(_dir)
		{
		case Direction.Up: 		return localPos.y + _fDistance;
		case Direction.Right: 	return localPos.x + _fDistance;
		case Direction.Forward: return localPos.z + _fDistance;
		// Only reached for a value outside the three Direction members.
		default : return 0;
		}
	}
}
