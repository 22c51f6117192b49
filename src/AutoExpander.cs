/*
 * Resizes the grid's RectTransform along one axis whenever its count of active children changes,
 * sizing it from cell size, ItemCountPadding, Padding and spacing.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(GridLayoutGroup))]
public class AutoExpander : MonoBehaviour {

	public bool ExpandHorizontally;
	public float Padding;
	public int ItemCountPadding = 2;
	
	GridLayoutGroup m_grid;
	float size;
	
	// Use this for initialization
	void Start () {
		m_grid = GetComponent<GridLayoutGroup>();
		if (ExpandHorizontally) {
			size = m_grid.cellSize.x;
		} else {
			size = m_grid.cellSize.y;
		}
	}
	
	int ActiveChildCount(Transform t) {
		int count = 0;
		for (int i = 0; i < t.childCount; i++) {
			if (t.GetChild(i).gameObject.activeSelf) {
				count++;
			}
		}
		return count;
	}

	int m_lastCount;
	void Update() {
		if (m_grid == null) return;
		int count = ActiveChildCount(m_grid.transform);
		if (count == m_lastCount) return;
		
		if (ExpandHorizontally) {
			size = m_grid.cellSize.x;
		} else {
			size = m_grid.cellSize.y;
		}
		
		
		//Calculate how many columns/rows it should be
		int columns = count / m_grid.constraintCount;
		// Example: 7 active items, constraintCount 3 and ItemCountPadding 2 give 7/3 = 2, plus 2,
		// so 4 cells of size before padding and spacing are added.
		columns += ItemCountPadding;
		float actualSize = size * columns;
		// Padding is multiplied by the scaleFactor of the parent canvas.
		actualSize += Padding * GetComponentInParent<Canvas>().scaleFactor;
		
		if (ExpandHorizontally) {
			// Spacing is added once per active item, not once per row.
			actualSize += (count * m_grid.spacing.x);
			(m_grid.transform as RectTransform).SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, actualSize);
		} else {
			actualSize += (count * m_grid.spacing.y);
			(m_grid.transform as RectTransform).SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, actualSize);
		}
		// The count is stored only after a resize, so the next change is measured against it.
		m_lastCount = count;
	}
}
