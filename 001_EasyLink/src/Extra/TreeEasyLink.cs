/*
 * Turns a WPF tree item into a labelled node that carries a display label, a level name, a folder
 * or archive path, a level type and an icon. The header is rebuilt as an icon-plus-text panel each
 * time an icon is chosen, and the text block inside that panel is kept so that later renames and
 * colour changes reach the visible header. InitDataToChild2 sets the label, name, type and path
 * first and the icon last, so the rebuilt header shows the current label.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using EasyLink.Extra;
using EasyLink.Message;
using EasyLink.Information;

namespace EasyLink.Extra
{
    public class TreeEasyLink : TreeViewItem
    {
        /// <summary>
        /// Level name compared by IsSameLevel; it is separate from the shown label in _LIdName.
        /// </summary>
        string _LName = "";
        public string LName
        {
            get
            {
                return _LName;
            }
            set
            {
                _LName = value;
            }
        }

        string _LPath = "";
        /// <summary>
        /// Shown label; it has no setter and is changed only through ChangeUIName or the calls that
        /// wrap it.
        /// </summary>
        private string _LIdName;
        private TREEICON _LIconType;
        public TREEICON LIconType
        {
            get { return _LIconType; }
            set { _LIconType = value; }
        }

        public string LIdName
        {
            get
            {
                return _LIdName;
            }
        }
        
        public string LPath
        {
            get
            {
                return _LPath;
            }
            set
            {
                _LPath = value;
            }
        }

        public enum LEVELTYPE{FILE=0,DIRECTORY=1,DSERIE=2,ESERIE=3}
        LEVELTYPE _LType = LEVELTYPE.FILE;
        public LEVELTYPE LType
        {
            get
            {
                return _LType;
            }
            set
            {
                _LType = value;
            }
        }

        /// <summary>
        /// Icon for the header; it stays null until SetIconFile picks one, and while it is null
        /// SetPanel builds a text-only header.
        /// </summary>
        System.Uri iconUriSource = null;        

        /// <summary>
        /// Replaced on every SetPanel call, so before the first panel is built, name and colour
        /// changes land on a block that is not shown.
        /// </summary>
        TextBlock mytextBlock = new TextBlock();
        public void SetAsSelected(bool mySelected)
        {
            if (mySelected)
            {
                // Vertical gradient from top (0,0) to bottom (0,1) between two opaque colours;
                // deselecting clears the background.
                LinearGradientBrush LG = new LinearGradientBrush();
                LG.StartPoint = new Point(0, 0);
                LG.EndPoint = new Point(0, 1);
                LG.GradientStops.Add(new GradientStop(Color.FromArgb(0xFF, 220, 235, 252), 0.0));
                LG.GradientStops.Add(new GradientStop(Color.FromArgb(0xFF, 193, 219, 252), 1.0));   
                this.Background = LG;
            }
            else
            {
                this.Background = null;
            }
        }

        public virtual bool ChangeUIName(string newName)
        {
           // The new text reaches the screen only if a panel already holds this block; otherwise
           // the next SetPanel picks up the label.
           _LIdName = newName;
           if (mytextBlock != null)
           {
               mytextBlock.Text = LIdName;
           }
            return true;
        }

        void SetPanel()
        {
            try
            {
                // Any failure while building the panel, such as an unreadable image, falls back to
                // a header with the plain label string.
                StackPanel st = new StackPanel();
                mytextBlock = new TextBlock();
                Image im = new Image();

                st.Margin = new System.Windows.Thickness(4, 0, 0, 0);
                st.Orientation = System.Windows.Controls.Orientation.Horizontal;

                if (iconUriSource != null)
                {
                    im.Source = new BitmapImage(iconUriSource);
                    im.Width = 22;
                    im.Height = 14;
                    st.Children.Add(im);
                }
                mytextBlock.Text = LIdName;
                mytextBlock.Margin = new System.Windows.Thickness(4, 0, 0, 0);

                st.Children.Add(mytextBlock);
                this.Header = st;
            }
            catch
            {
                //Default
                this.Header = LIdName;
            }
        }
        public virtual bool ChangeAllName(string newUIName,string newName,string newPath)
        {
            // string.Copy throws on a null name or path, and by then the shown label has already
            // changed.
            ChangeUIName(newUIName);
            LName = string.Copy(newName);
            LPath = string.Copy(newPath);
            return true;
        }
        public enum TREEICON{CUSTOM=0,FACTORY=1,DISPLAYUNIT=2,DIRECTORY=3,FILE=4};
        public bool SetIconFile(TREEICON iconType)
        {
            bool ok = false;

            try
            {
                // CUSTOM leaves iconUriSource as it was, so an image chosen earlier by file path
                // stays on the rebuilt panel.
                switch (iconType)
                {
                    case TREEICON.DISPLAYUNIT:
                        iconUriSource = EasyLink.Information.Directories.GetDisplayUnitImage();
                        _LIconType = TREEICON.DISPLAYUNIT;
                        break;
                    case TREEICON.DIRECTORY:
                        iconUriSource = EasyLink.Information.Directories.GetDirectoryImage();
                        _LIconType = TREEICON.DIRECTORY;
                        break;
                    case TREEICON.FACTORY:
                        iconUriSource = EasyLink.Information.Directories.GetFactoryImage();
                        _LIconType = TREEICON.FACTORY;
                        break;
                    case TREEICON.FILE:
                        iconUriSource = EasyLink.Information.Directories.GetFileImage();
                        _LIconType = TREEICON.FILE;
                        break;
                    case TREEICON.CUSTOM:
                        _LIconType = TREEICON.CUSTOM;
                        break;
                }
                SetPanel();
                // Returns true even when SetPanel fell back to the plain-text header, because
                // SetPanel catches its own errors.
                ok = true;
            }
            catch
            {
            }
            return ok;
        }

        public bool SetIconFile(string fp)
        {
            bool ok = false;
            // The path must be non-empty, must name an existing file and must be absolute; a
            // relative path such as "icon.png" makes the Uri constructor throw, so the old icon
            // stays and false is returned.
            if (fp == null) return false;
            if (fp.Length < 1) return false;
            if (!System.IO.File.Exists(fp)) return false;
            

            try
            {
                iconUriSource = new System.Uri(fp, System.UriKind.Absolute);
                _LIconType = TREEICON.CUSTOM;
                SetPanel();
                ok = true;
            }
            catch
            {
            }
            return ok;
        }

        public void InitDataToChild2(string newIdName, string levelName, LEVELTYPE newType, string dirPath, TREEICON iconType)
        {
            // The label, name, type and path are set before the icon, because setting the icon
            // rebuilds the header from LIdName.
            ChangeUIName(newIdName);
            LName = string.Copy(levelName);
            LType = newType;
            LPath = string.Copy(dirPath);
            SetIconFile(iconType);
        }
        public bool IsSameLevel(string newLName)
        {
            return LName.Equals(newLName);
        }
        public bool IsSameLevel(TreeEasyLink mt)
        {
            return LName.Equals(mt.LName);
        }

        public enum TOUCHEDTYPE { NEW=0,NORMAL=1,UNTOUCHED=2};
        public void SetTouchedType(TOUCHEDTYPE newTouchType=TOUCHEDTYPE.NEW)
        {
            // NORMAL has no case of its own and falls into the gray default.
            switch(newTouchType)
            {
                case TOUCHEDTYPE.NEW:
                    mytextBlock.Foreground = new SolidColorBrush(Colors.Green);    
                    break;
                case TOUCHEDTYPE.UNTOUCHED:
                    mytextBlock.Foreground = new SolidColorBrush(Colors.Blue);
                    break;
                default:
                    mytextBlock.Foreground = new SolidColorBrush(Colors.Gray);    
                    break;
            }

        }
        public bool IsFileItem()
        {
            if (LType == LEVELTYPE.FILE) return true;
            return false;
        }
        public bool IsDirectoryItem()
        {
            // Both serie types count as directories, so an ESERIE item also returns true here.
            if (LType == LEVELTYPE.DIRECTORY || LType == LEVELTYPE.DSERIE || LType == LEVELTYPE.ESERIE) return true;
            return false;
        }
        public bool IsESERIEItem()
        {
            if (LType == LEVELTYPE.ESERIE) return true;
            return false;
        }
        public bool IsDSERIEItem()
        {
            if (LType == LEVELTYPE.DSERIE) return true;
            return false;
        }
        public bool IsTopNode()
        {
            // Matches the exact runtime type name, so only an item whose parent's class is named
            // TreeView counts as a top node.
            return this.Parent.GetType().Name.Equals("TreeView");
        }
    }
}
