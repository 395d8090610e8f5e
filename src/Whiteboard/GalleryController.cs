using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace InteractiveWhiteboard
{
    /// <summary>
    /// A whiteboard: its pages with their tabs, the one shown, and the controls that show while the
    /// pointer is over it. Every change goes to the other visitors through the zone: the shown page
    /// as the content's state, a page added or deleted as a content message.
    /// </summary>
    public class GalleryController : NetworkContent
    {
        private enum PageChange
        {
            Added,
            Deleted
        }

        [SerializeField] private WhiteboardPageCreatePanel _createPanel;
        [SerializeField] private WhiteboardTab _tabPrefab;
        [SerializeField] private Transform _tabsContainer;
        [SerializeField] private Image _pageView;
        [SerializeField] private GameObject _controls;

        private readonly Dictionary<int, DocumentPage> _pages = new Dictionary<int, DocumentPage>();
        private readonly Dictionary<int, WhiteboardTab> _tabs = new Dictionary<int, WhiteboardTab>();
        private DocumentPage _shownPage;

        private void Start()
        {
            _createPanel.Initialize(CreatePanel_PageCreated);
        }

        public void OnAddPageClick()
        {
            _createPanel.Open();
        }

        public void SetPointerOnUIStatus(bool isPointerOnUI)
        {
            _controls.SetActive(isPointerOnUI);
        }

        public void DeletePage(int id)
        {
            RemovePage(id);
            SendPageChange(PageChange.Deleted, BitConverter.GetBytes(id));
        }

        public void OnSelectPage(int id)
        {
            ShowPage(id);
            SynchronizeState();
        }

        public override byte[] Serialize()
        {
            return BitConverter.GetBytes(_shownPage != null ? _shownPage.Info.Id : 0);
        }

        public override void Deserialize(ArraySegment<byte> data, int offset)
        {
            int id = BitConverter.ToInt32(data.Array, data.Offset + offset);
            if (_pages.ContainsKey(id))
            {
                ShowPage(id);
            }
        }

        /// <summary>
        /// The change, then the added page (WhiteboardPageInfo's layout, to the end) or the deleted
        /// page's id.
        /// </summary>
        public override void UpdateView(ArraySegment<byte> data, int offset)
        {
            int position = data.Offset + offset;
            if ((PageChange)BitConverter.ToInt32(data.Array, position) == PageChange.Added)
            {
                var info = new WhiteboardPageInfo();
                info.Deserialize(data.Array, position + sizeof(int));
                AddPage(info);
            }
            else
            {
                RemovePage(BitConverter.ToInt32(data.Array, position + sizeof(int)));
            }
        }

        /// <summary>
        /// Visitors make pages at the same time, so a page's id is drawn at random rather than
        /// counted.
        /// </summary>
        private void CreatePanel_PageCreated(WhiteboardPageInfo info)
        {
            info.Id = UnityEngine.Random.Range(1, int.MaxValue);
            AddPage(info);
            SendPageChange(PageChange.Added, info.Serialize());
            OnSelectPage(info.Id);
        }

        private void AddPage(WhiteboardPageInfo info)
        {
            var page = new DocumentPage(info);
            _pages[info.Id] = page;
            WhiteboardTab tab = Instantiate(_tabPrefab, _tabsContainer);
            tab.Initialize(info.Id, info.Name, this, page);
            _tabs[info.Id] = tab;
        }

        /// <summary>
        /// A deleted shown page leaves the board empty until another page is chosen.
        /// </summary>
        private void RemovePage(int id)
        {
            if (!_pages.Remove(id, out DocumentPage page))
            {
                return;
            }
            _tabs[id].RemoveSelf();
            _tabs.Remove(id);
            if (page == _shownPage)
            {
                _shownPage = null;
                _pageView.sprite = null;
            }
        }

        private void ShowPage(int id)
        {
            _shownPage?.SetActive(false);
            _shownPage = _pages[id];
            _shownPage.SetActive(true);
            Texture2D texture = _shownPage.Info.BackgroundTexture;
            _pageView.sprite = Sprite.Create(texture, new Rect(0f, 0f, texture.width, texture.height), new Vector2(0.5f, 0.5f));
        }

        private void SendPageChange(PageChange change, IEnumerable<byte> payload)
        {
            var message = new List<byte>(BitConverter.GetBytes((int)change));
            message.AddRange(payload);
            SendContentMessage(message);
        }
    }
}
