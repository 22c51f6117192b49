/*
 * Cycles through Blocks from last to first, hiding each for 0.45 seconds and then showing it
 * again, until Stop is called, after which every block is shown.
 */
using UnityEngine;
using System.Collections;

public class BlockAnimator : MonoBehaviour
{
    public RectTransform[] Blocks;
    private bool m_stop = false;

    void Start()
    {
        // With no blocks the animation never starts.
        if (Blocks == null || Blocks.Length == 0)
        {
            return;
        }
        StartCoroutine(AnimateBlocks());
    }

    void OnDestroy()
    {
        StopCoroutine("AnimateBlocks");
    }

    public void Stop()
    {
        m_stop = true;
    }

    IEnumerator AnimateBlocks()
    {
        int index = Blocks.Length - 1;
        // m_stop is checked only between cycles, so Stop takes effect after the current wait ends.
        while (m_stop == false)
        {
            Blocks[index].gameObject.SetActive(false);
            yield return new WaitForSeconds(.45f);
            Blocks[index].gameObject.SetActive(true);
            index--;
            // Wraps after the first block, so with 3 blocks the order is 2, 1, 0, 2.
            if (index < 0)
            {
                index = Blocks.Length - 1;
            }
        }

        foreach (RectTransform rect in Blocks)
        {
            rect.gameObject.SetActive(true);
        }
    }
}
