// Stand-in for UIWidgets, the Unity UI widget library: ListView, TreeView, ObservableList, Dialog. Selecting an item
// fires its events as a click does; the host reads a dialog's title and presses its buttons with Click.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;

namespace UIWidgets
{
	public class ObservableList<T> : Collection<T>
	{
		public event Action OnChange;
		private int updating;

		public void BeginUpdate()
		{
			updating++;
		}

		public void EndUpdate()
		{
			updating--;
			Changed();
		}

		private void Changed()
		{
			if (updating == 0 && OnChange != null)
			{
				OnChange();
			}
		}

		protected override void InsertItem(int index, T item)
		{
			base.InsertItem(index, item);
			Changed();
		}

		protected override void SetItem(int index, T item)
		{
			base.SetItem(index, item);
			Changed();
		}

		protected override void RemoveItem(int index)
		{
			base.RemoveItem(index);
			Changed();
		}

		protected override void ClearItems()
		{
			base.ClearItems();
			Changed();
		}
	}

	public class ListView : MonoBehaviour
	{
		public readonly ObservableList<string> DataSource = new ObservableList<string>();
		public readonly UnityEvent<int, string> OnSelect = new UnityEvent<int, string>();
		public readonly UnityEvent<int, string> OnSelectString = new UnityEvent<int, string>();
		public string[] Items = new string[0];
		private int selectedIndex = -1;

		public int SelectedIndex
		{
			get { return selectedIndex; }
			set
			{
				if (value == -1)
				{
					DeselectCurrent();
				}
				else
				{
					Select(value);
				}
			}
		}

		public void Select(int index)
		{
			if (index < 0)
			{
				return;
			}
			selectedIndex = index;
			OnSelect.Invoke(index, DataSource[index]);
			OnSelectString.Invoke(index, DataSource[index]);
		}

		public void DeselectCurrent()
		{
			selectedIndex = -1;
		}

		public int GetItemsCount()
		{
			return DataSource.Count;
		}

		public int Add(string item)
		{
			DataSource.Add(item);
			UpdateItems();
			return DataSource.Count - 1;
		}

		public int Remove(string item)
		{
			var index = DataSource.IndexOf(item);
			DataSource.RemoveAt(index);
			selectedIndex = selectedIndex == index ? -1 : selectedIndex > index ? selectedIndex - 1 : selectedIndex;
			UpdateItems();
			return index;
		}

		public void Clear()
		{
			DataSource.Clear();
			selectedIndex = -1;
			UpdateItems();
		}

		public void UpdateItems()
		{
			Items = DataSource.ToArray();
		}
	}

	public class TreeViewItem
	{
		public string Name;
		public object Data;

		public TreeViewItem(string name)
		{
			Name = name;
		}
	}

	public class TreeNode<TItem>
	{
		public TItem Item;
		public TreeNode<TItem> Parent;
		public bool IsVisible;
		internal Action Changed;
		private ObservableList<TreeNode<TItem>> nodes;
		private bool isExpanded;

		public TreeNode(TItem item, ObservableList<TreeNode<TItem>> nodes = null, bool isExpanded = false, bool isVisible = true)
		{
			Item = item;
			Nodes = nodes;
			this.isExpanded = isExpanded;
			IsVisible = isVisible;
		}

		public ObservableList<TreeNode<TItem>> Nodes
		{
			get { return nodes; }
			set
			{
				nodes = value;
				if (nodes != null)
				{
					nodes.OnChange += NodesChanged;
				}
				NodesChanged();
			}
		}

		public bool IsExpanded
		{
			get { return isExpanded; }
			set
			{
				isExpanded = value;
				Notify();
			}
		}

		// the ancestors below the tree's hidden root: its Count is the node's depth
		public List<TreeNode<TItem>> Path
		{
			get
			{
				var path = new List<TreeNode<TItem>>();
				for (var node = Parent; node != null && node.Parent != null; node = node.Parent)
				{
					path.Add(node);
				}
				return path;
			}
		}

		private void NodesChanged()
		{
			foreach (var node in nodes ?? Enumerable.Empty<TreeNode<TItem>>())
			{
				node.Parent = this;
			}
			Notify();
		}

		private void Notify()
		{
			if (Parent != null)
			{
				Parent.Notify();
			}
			else if (Changed != null)
			{
				Changed();
			}
		}
	}

	public class TreeView : MonoBehaviour
	{
		public readonly UnityEvent<TreeNode<TreeViewItem>> NodeSelected = new UnityEvent<TreeNode<TreeViewItem>>();
		public readonly UnityEvent<TreeNode<TreeViewItem>> NodeDeselected = new UnityEvent<TreeNode<TreeViewItem>>();
		public readonly List<TreeNode<TreeViewItem>> Items = new List<TreeNode<TreeViewItem>>();
		private readonly TreeNode<TreeViewItem> root = new TreeNode<TreeViewItem>(null, new ObservableList<TreeNode<TreeViewItem>>());
		private TreeNode<TreeViewItem> selected;

		public TreeView()
		{
			root.Changed = Refresh;
		}

		public ObservableList<TreeNode<TreeViewItem>> Nodes
		{
			get { return root.Nodes; }
		}

		public void Refresh()
		{
			Items.Clear();
			Show(Nodes);
		}

		private void Show(IEnumerable<TreeNode<TreeViewItem>> nodes)
		{
			foreach (var node in nodes.Where(n => n.IsVisible))
			{
				Items.Add(node);
				if (node.IsExpanded && node.Nodes != null)
				{
					Show(node.Nodes);
				}
			}
		}

		public int GetItemsCount()
		{
			return Items.Count;
		}

		public void Clear()
		{
			Nodes.Clear();
		}

		public void SelectNode(TreeNode<TreeViewItem> node)
		{
			DeselectCurrent();
			selected = node;
			NodeSelected.Invoke(node);
		}

		public void DeselectCurrent()
		{
			if (selected != null)
			{
				var node = selected;
				selected = null;
				NodeDeselected.Invoke(node);
			}
		}
	}

	public class DialogActions : Dictionary<string, Func<bool>>
	{
	}

	public class Dialog : MonoBehaviour
	{
		private static Dialog shown;
		public string Title;
		public string Message;
		public DialogActions Buttons;

		public Dialog Template()
		{
			return Instantiate(this);
		}

		/// <summary>
		/// Only the title, message and buttons are stored before the dialog is activated.
		/// focusButton, position, icon and the modal arguments are ignored, so no button is focused
		/// and no modal backdrop is drawn, unlike UIWidgets' Dialog.
		/// </summary>
		public void Show(string title, string message, DialogActions buttons, string focusButton, Vector3? position, object icon, bool modal, object modalSprite, Color? modalColor)
		{
			Title = title;
			Message = message;
			Buttons = buttons;
			gameObject.SetActive(true);
			shown = this;
		}

		public void Click(string button)
		{
			// an action that unloaded the scene has destroyed the dialog with it
			if (Buttons[button]() && this != null)
			{
				gameObject.SetActive(false);
			}
		}

		public static Dialog Shown
		{
			get { return shown != null && shown.gameObject.activeSelf ? shown : null; }
		}

		public static bool Close()
		{
			if (shown != null)
			{
				shown.gameObject.SetActive(false);
			}
			return true;
		}
	}
}
