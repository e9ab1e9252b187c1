/*
 * Turns a UI Image into a clickable piano key that animates when pressed and reports pointer
 * activity to listeners. Pointer down and up, and the ForcePress and ForceRelease calls, go
 * through Press and Release. These flip m_IsPressed and run one coroutine at a time that slides
 * the key down by pressDepth from its resting position and blends its color. Hover changes the
 * CanvasGroup alpha, and an optional pulsing highlight tints the key while it is not pressed.
 * Initialize must run before any pointer input, since key info, colors and the resting position
 * all come from it.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using TMPro; 

namespace VirtualPiano
{
    /// <summary>
    /// Because an Image is required, GetComponent&lt;Image&gt; in Awake and Initialize finds one.
    /// </summary>
    [RequireComponent(typeof(Image))]
    public class Virtual2D_PianoKey : MonoBehaviour, 
    IPointerDownHandler, IPointerUpHandler, 
    IPointerEnterHandler, IPointerExitHandler
    {
        // Components
        private Image keyImage;
        /// <summary>
        /// Its anchoredPosition is what the press and release animations move.
        /// </summary>
        private RectTransform rectTransform;
        
        // Key state
        public Virtual2DPianoKeyInfo m_KeyInfo { get; private set; }
        /// <summary>
        /// The shared flag that Press and Release guard on, so a repeated down or up does nothing;
        /// the hover and highlight code also read it before touching alpha or color.
        /// </summary>
        public bool m_IsPressed { get; private set; }
        
        // Animation settings
        private Color normalColor;
        private Color pressedColor;
        private float animationDuration;
        private float pressDepth;
        /// <summary>
        /// Both animation targets are computed from this resting point rather than from the current
        /// position, so an interrupted press or release still ends at the same spot.
        /// </summary>
        private Vector2 originalPosition;
        /// <summary>
        /// Holds the one running press or release coroutine; each new one stops the previous, so
        /// two never fight over position and color.
        /// </summary>
        private Coroutine currentAnimation;

        private const bool BLACK_KEY_GET_TRANSPARENT_WHEN_HOVER = true;
        /// <summary>
        /// Used as the black key's hover alpha and also as the alpha a white key fades to while
        /// pressed.
        /// </summary>
        private const float BLACK_KEY_HOVER_ALPHA = 0.85f;
        private const float WHITE_KEY_HOVER_ALPHA = 0.75f;

        // 为白键和黑键添加不同的透明度设置
        private CanvasGroup canvasGroup;

        // 添加一个字段来存储键盘笔记标签的引用
        private TMPro.TextMeshProUGUI noteLabelText;
        
        // 高亮效果相关字段
        private Coroutine highlightCoroutine;
        /// <summary>
        /// Null means no label has been saved. It is set only the first time highlight text is
        /// shown, so calling StartHighlightEffect twice with text keeps the true original rather
        /// than the first highlight text.
        /// </summary>
        private string originalNoteLabel;

        // Events
        public event System.Action<Virtual2D_PianoKey, InteractionType> OnKeyInteraction;

        /// <summary>
        /// Sent with OnKeyInteraction so one handler can tell the four pointer callbacks apart.
        /// </summary>
        public enum InteractionType
        {
            PointerDown,
            PointerUp,
            PointerEnter,
            PointerExit
        }

        /// <summary>
        /// Awake caches components and makes sure a CanvasGroup exists for the alpha effects.
        /// </summary>
        void Awake()
        {
            keyImage = GetComponent<Image>();
            rectTransform = GetComponent<RectTransform>();
            
            // 添加CanvasGroup组件以控制透明度
            canvasGroup = gameObject.GetComponent<CanvasGroup>();
            if (canvasGroup == null)
            {
                canvasGroup = gameObject.AddComponent<CanvasGroup>();
            }
            
            // A provisional resting position; Initialize captures it again, so the key should be
            // placed before Initialize is called.
            originalPosition = rectTransform.anchoredPosition;
        }

        /// <summary>
        /// Initialize the piano key with specific settings
        /// </summary>
        public void Initialize(
            Virtual2DPianoKeyInfo keyInfo, 
            Color normalColor, 
            Color pressedColor, 
            float animationDuration = 0.1f, 
            float pressDepth = 5f)
        {
            m_KeyInfo = keyInfo;
            this.normalColor = normalColor;
            this.pressedColor = pressedColor;
            this.animationDuration = animationDuration;
            this.pressDepth = pressDepth;
            
            // 确保组件引用已初始化
            if (keyImage == null)
                keyImage = GetComponent<Image>();
                
            // These null checks cover Initialize being called before Awake has run, for example on
            // an inactive object.
            if (rectTransform == null)
                rectTransform = GetComponent<RectTransform>();
                
            // Get or add canvas group
            if (canvasGroup == null)
            {
                canvasGroup = GetComponent<CanvasGroup>();
                if (canvasGroup == null)
                {
                    canvasGroup = gameObject.AddComponent<CanvasGroup>();
                }
            }
            
            // 确保在设置位置前已获取原始位置
            originalPosition = rectTransform.anchoredPosition;
            
            // 设置初始颜色和类型
            keyImage.color = normalColor;
            
            // Black keys should be rendered on top
            if (keyInfo.IsBlackKey)
            {
                // This reorders only at the moment of the call, so a sibling created or moved
                // afterward still draws above this black key.
                transform.SetAsLastSibling();
            }
        }

        /// <summary>
        /// 开始高亮效果
        /// </summary>
        /// <param name="highlightColor">高亮颜色</param>
        /// <param name="pulseSpeed">脉冲速度，默认值为1.5</param>
        /// <param name="highlightText">要显示在标签上的高亮文本</param>
        public void StartHighlightEffect(Color highlightColor, float pulseSpeed = 1.5f, string highlightText = "")
        {
            // The old pulse is stopped first so two coroutines never write the color in the same
            // frame.
            if (highlightCoroutine != null)
            {
                StopCoroutine(highlightCoroutine);
            }
            
            // 开始高亮效果协程
            highlightCoroutine = StartCoroutine(HighlightPulseCoroutine(highlightColor, pulseSpeed));
            
            // 如果指定了高亮文本，显示它
            if (!string.IsNullOrEmpty(highlightText) && noteLabelText != null)
            {
                // 保存原始标签文本
                if (originalNoteLabel == null)
                    originalNoteLabel = noteLabelText.text;
                
                // 显示高亮文本
                SetNoteLabel(highlightText);
            }
        }
        
        /// <summary>
        /// 停止高亮效果
        /// </summary>
        public void StopHighlightEffect()
        {
            if (highlightCoroutine != null)
            {
                StopCoroutine(highlightCoroutine);
                highlightCoroutine = null;
            }
            
            // 恢复正常颜色
            if (!m_IsPressed)
                keyImage.color = normalColor;
            
            // 如果已修改过标签，恢复原始标签
            if (!string.IsNullOrEmpty(originalNoteLabel))
            {
                // The label is restored only when a non-empty one was saved; a saved empty string
                // is simply dropped.
                SetNoteLabel(originalNoteLabel);
            }
            originalNoteLabel = null;
        }
        
        /// <summary>
        /// 高亮脉冲效果协程
        /// </summary>
        private IEnumerator HighlightPulseCoroutine(Color highlightColor, float pulseSpeed)
        {
            // This runs forever by design; each frame it recomputes the tint from global time, so
            // no per-pulse state is kept.
            while (true)
            {
                // 计算从0到1再到0的脉冲值
                float pulse = Mathf.PingPong(Time.time * pulseSpeed, 1f);
                
                // 使用平滑的过渡
                pulse = Mathf.SmoothStep(0f, 1f, pulse);
                
                // 如果按键没有被按下状态，则应用高亮效果
                if (!m_IsPressed)
                {
                    // 在正常颜色和高亮颜色之间平滑过渡
                    keyImage.color = Color.Lerp(normalColor, highlightColor, pulse);
                }
                
                // While the key is pressed the color is left to the press animation; the pulse
                // starts writing it again as soon as m_IsPressed clears.
                yield return null;
            }
        }

        // IPointerDownHandler implementation
        public void OnPointerDown(PointerEventData eventData)
        {
            // The event fires only on a real transition into the pressed state; ForcePress never
            // raises it.
            if (!m_IsPressed)
            {
                Press();
                OnKeyInteraction?.Invoke(this, InteractionType.PointerDown);
            }
        }

        // IPointerUpHandler implementation
        public void OnPointerUp(PointerEventData eventData)
        {
            // Releasing a key that was pressed by ForcePress still raises PointerUp here, because
            // only the flag is checked.
            if (m_IsPressed)
            {
                Release();
                OnKeyInteraction?.Invoke(this, InteractionType.PointerUp);
            }
        }
        
        // IPointerEnterHandler implementation
        public void OnPointerEnter(PointerEventData eventData)
        {
            // 当鼠标进入按键区域时，调整透明度
            if (!m_IsPressed && canvasGroup != null)
            {
                // 黑键和白键使用不同的透明度
                float targetAlpha = m_KeyInfo.IsBlackKey ? BLACK_KEY_HOVER_ALPHA : WHITE_KEY_HOVER_ALPHA;
                // Hover alpha is skipped while pressed so it does not override the press fade.
                canvasGroup.alpha = targetAlpha;
            }
            
            // The enter event is raised even when the key is pressed and the alpha is left
            // unchanged.
            OnKeyInteraction?.Invoke(this, InteractionType.PointerEnter);
        }
        
        // IPointerExitHandler implementation
        public void OnPointerExit(PointerEventData eventData)
        {
            // 当鼠标离开按键区域时，恢复不透明度
            if (!m_IsPressed && canvasGroup != null)
            {
                // Leaving a pressed key keeps the pressed alpha; the release animation restores it
                // later.
                canvasGroup.alpha = 1f;
            }
            
            OnKeyInteraction?.Invoke(this, InteractionType.PointerExit);
        }

        private void Press()
        {
            // This guard lets ForcePress be called repeatedly without restarting the animation.
            if (m_IsPressed)
                return;
            
            m_IsPressed = true;
            
            // 停止当前动画
            if (currentAnimation != null)
            {
                // The new animation starts from wherever the stopped one left the key, so a quick
                // re-press glides on from that point instead of jumping.
                StopCoroutine(currentAnimation);
            }
            
            // 开始按下动画
            currentAnimation = StartCoroutine(AnimatePress());
        }

        private void Release()
        {
            if (!m_IsPressed)
                return;
            
            m_IsPressed = false;
            
            // 停止当前动画
            if (currentAnimation != null)
            {
                StopCoroutine(currentAnimation);
            }
            
            // 开始释放动画
            currentAnimation = StartCoroutine(AnimateRelease());
        }
        
        /// <summary>
        /// 强制按下琴键（由外部调用，用于自动演奏等功能）
        /// </summary>
        public void ForcePress()
        {
            Press();
        }
        
        /// <summary>
        /// 强制释放琴键（由外部调用，用于自动演奏等功能）
        /// </summary>
        public void ForceRelease()
        {
            Release();
        }

        private IEnumerator AnimatePress()
        {
            float elapsed = 0f;
            Vector2 startPos = rectTransform.anchoredPosition;
            // Example: resting at (0, 0) with pressDepth 5, the target is (0, -5).
            Vector2 targetPos = originalPosition + Vector2.down * pressDepth;
            Color startColor = keyImage.color;
            
            while (elapsed < animationDuration)
            {
                elapsed += Time.deltaTime;
                // t can pass 1 on the last frame, but SmoothStep clamps it. With a duration of 0.1
                // and about 0.016 s per frame, this takes roughly 7 frames; a duration of 0 skips
                // the loop and jumps straight to the final state.
                float t = elapsed / animationDuration;
                
                // 平滑插值
                t = Mathf.SmoothStep(0f, 1f, t);
                
                // 更新位置和颜色
                rectTransform.anchoredPosition = Vector2.Lerp(startPos, targetPos, t);
                keyImage.color = Color.Lerp(startColor, pressedColor, t);
                
                // 白键按下时逐渐变得半透明
                if (!m_KeyInfo.IsBlackKey && canvasGroup != null)
                {
                    // White keys fade from fully opaque to 0.85 over the press.
                    canvasGroup.alpha = Mathf.Lerp(1f, BLACK_KEY_HOVER_ALPHA, t);
                }
                
                yield return null;
            }
            
            // 确保最终状态
            rectTransform.anchoredPosition = targetPos;
            // These final writes remove any leftover from the last fractional frame.
            keyImage.color = pressedColor;
            
            // 白键按下时保持半透明
            if (!m_KeyInfo.IsBlackKey && canvasGroup != null)
            {
                canvasGroup.alpha = BLACK_KEY_HOVER_ALPHA;
            }
        }

        private IEnumerator AnimateRelease()
        {
            float elapsed = 0f;
            // It starts from the current position and color, so releasing mid-press reverses
            // smoothly.
            Vector2 startPos = rectTransform.anchoredPosition;
            Color startColor = keyImage.color;
            
            while (elapsed < animationDuration)
            {
                elapsed += Time.deltaTime;
                float t = elapsed / animationDuration;
                
                // 平滑插值
                t = Mathf.SmoothStep(0f, 1f, t);
                
                // 更新位置和颜色
                rectTransform.anchoredPosition = Vector2.Lerp(startPos, originalPosition, t);
                keyImage.color = Color.Lerp(startColor, normalColor, t);
                
                // 释放后恢复不透明
                if (canvasGroup != null)
                {
                    // This lerps from the already-changed alpha each frame, so it compounds and
                    // reaches 1 sooner than t alone. Example: alpha 0.85 at t = 0.5 gives 0.925.
                    canvasGroup.alpha = Mathf.Lerp(canvasGroup.alpha, 1f, t);
                }
                
                yield return null;
            }
            
            // 确保最终状态
            rectTransform.anchoredPosition = originalPosition;
            keyImage.color = normalColor;
            
            // 确保最终状态是完全不透明
            if (canvasGroup != null)
            {
                // Full opacity is forced here because the compounding lerp may not land exactly on
                // 1.
                canvasGroup.alpha = 1f;
            }
        }
        
        /// <summary>
        /// Sets the TextMeshProUGUI component that displays the note label for this piano key
        /// </summary>
        /// <param name="labelComponent">The TextMeshProUGUI component to use for displaying note labels</param>
        public void SetNoteLabelComponent(TMPro.TextMeshProUGUI labelComponent)
        {
            // If the label component is null, SetNoteLabel and the highlight text do nothing.
            noteLabelText = labelComponent;
        }

        
        /// <summary>
        /// Sets the label text for this piano key
        /// </summary>
        /// <param name="labelText">The text to display on this key</param>
        public void SetNoteLabel(string labelText)
        {
            // 如果存储了键盘笔记标签文本组件的引用，则更新其显示
            if (noteLabelText != null)
            {
                // Only the text changes; the label's color and layout are untouched.
                noteLabelText.text = labelText;
            }
        }
        
        /// <summary>
        /// Reset key to default state
        /// </summary>
        public void ResetKey()
        {
            // 确保按键完全退出按下状态
            m_IsPressed = false;
            
            // 停止所有动画
            if (currentAnimation != null)
            {
                // ResetKey jumps to rest with no animation and raises no event, and the highlight
                // coroutine keeps running.
                StopCoroutine(currentAnimation);
                currentAnimation = null;
            }
            
            // 重置位置和颜色
            rectTransform.anchoredPosition = originalPosition;
            // The color is reset to normal even if a highlight pulse will overwrite it next frame.
            keyImage.color = normalColor;
            
            // 重置透明度，确保按键完全可见
            if (canvasGroup != null)
            {
                canvasGroup.alpha = 1f;
            }
        }
        
        /// <summary>
        /// Clean up before destroy
        /// </summary>
        private void OnDestroy()
        {
            if (currentAnimation != null)
            {
                // Only the press or release coroutine is stopped here; the highlight coroutine is
                // not referenced.
                StopCoroutine(currentAnimation);
            }
        }
    }

}
