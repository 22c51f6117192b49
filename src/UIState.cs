/*
 * Base for screens on UIManager's stack. The Supressed setter fades a screen out or in through
 * AlphaControl, or, when there is none, toggles or destroys it. It then calls OnSupression or
 * OnUnsupressed, which switch CanvasGroup input and the Animator's Supressed flag and which
 * subclasses may override. Awake must run first so those components are cached.
 */
using UnityEngine;
using System.Collections;

public class UIState : MonoBehaviour
{
    public bool HideWhenSupressed = true;
    public bool DestroyWhenUnreferenced = true;
    /// <summary>
    /// Screens start suppressed until the setter is used.
    /// </summary>
    protected bool m_supressed = true;
    protected CanvasGroup m_canvasGroup;
    protected Animator m_animation;
    private bool m_loading;

    public UIManager Manager { get; set; }

    public bool IsLoading
    {
        get { return m_loading; }
        set { m_loading = value; }
    }

    public string LoadingMessage { get; set; }

    protected virtual void Awake()
    {
        m_canvasGroup = GetComponent<CanvasGroup>();
        m_animation = GetComponent<Animator>();
    }

    protected virtual void OnSupression()
    {
        if(m_canvasGroup)
        {
            m_canvasGroup.blocksRaycasts = false;
            m_canvasGroup.interactable = false;
        }
        if(m_animation)
        {
            m_animation.SetBool("Supressed", true);
        }
    }

    protected virtual void OnUnsupressed()
    {
        if (m_canvasGroup)
        {
            m_canvasGroup.blocksRaycasts = true;
            m_canvasGroup.interactable = true;
        }
        if (m_animation)
        {
            m_animation.SetBool("Supressed", false);
        }
    }
    
    public bool Supressed
    {
        get { return m_supressed; }
        set
        {
            m_supressed = value;
            // Visual changes happen when HideWhenSupressed is set or when the screen has left the
            // manager's stack. Manager is read here without a null check whenever
            // HideWhenSupressed is false and DestroyWhenUnreferenced is true.
            if(HideWhenSupressed || (DestroyWhenUnreferenced && !Manager.IsOnStack(this)))
            {
                AlphaControl alphaControl = gameObject.GetComponent<AlphaControl>();

                if (alphaControl)
                {
                    // The fade ends in destruction only when the screen is no longer on the stack.
                    alphaControl.DestroyOnFadeOut = DestroyWhenUnreferenced && !Manager.IsOnStack(this);
                    if (m_supressed)
                    {
                        alphaControl.FadeOut();
                    }
                    else
                    {
                        alphaControl.FadeIn();
                    }
                }
                else
                {
                    Debug.LogError(gameObject.name + " has no alpha control!");
                    if (m_supressed && Manager != null && DestroyWhenUnreferenced && !Manager.IsOnStack(this))
                    {
                        Destroy(gameObject);
                    }
                    else
                    {
                        // Without AlphaControl, the active state simply mirrors suppression.
                        gameObject.SetActive(!m_supressed);
                    }
                }
            }

            // The hooks run after any visual change, and also when no visual change was made.
            if(m_supressed)
            {
                OnSupression();
            }
            else
            {
                OnUnsupressed();
            }
        }
    }

    // Close after time
    public IEnumerator CloseInSeconds(float time)
    {
        // Meant to be started as a coroutine; after the delay it pops the manager's stack.
        yield return new WaitForSeconds(time);
        Manager.Pop();
    }

    public virtual void PopFromStack()
    {
        // Both pop methods do nothing when no Manager has been assigned.
        if(Manager)
        {
            Manager.Pop();
        }
    }

    public virtual void PopToDefault()
    {
        if(Manager)
        {
            Manager.PopToDefault();    
        }
    }
}
