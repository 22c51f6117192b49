using UnityEngine;

/// <summary>
/// First-run tutorial: a few pages shown one at a time. StartupDirector waits while it is the
/// current state, so closing it lets the app carry on. Callers raise its own Canvas's sorting order
/// to draw it above their screen.
/// </summary>
[RequireComponent(typeof(Canvas))]
public class IntroTutorial : UIState
{
	public GameObject[] Pages = new GameObject[0];

	int m_page;

	void Start()
	{
		ShowPage(0);
	}

	void ShowPage(int page)
	{
		m_page = page;
		for (int i = 0; i < Pages.Length; i++)
		{
			Pages[i].SetActive(i == m_page);
		}
	}

	/// <summary>
	/// Shows the next page; on the last page it closes the tutorial.
	/// </summary>
	public void Next()
	{
		if (m_page + 1 < Pages.Length)
		{
			ShowPage(m_page + 1);
		}
		else
		{
			Close();
		}
	}

	public void Close()
	{
		PopFromStack();
	}
}
