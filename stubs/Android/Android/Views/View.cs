// Stand-in for Mono.Android's Android.Views: views, view groups, the window's display, touch events.
// Nothing is drawn on this device: views keep their tree and the values the app reads back.
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Util;

namespace Android.Views
{
    public enum GravityFlags
    {
        CenterVertical = 16,
        Center = 17
    }

    public enum TextAlignment
    {
        Center = 4
    }

    public enum MotionEventActions
    {
        Down = 0,
        Move = 2
    }

    public sealed class MotionEvent : Java.Lang.Object
    {
        float y;

        public MotionEventActions Action { get; }

        /// <summary>
        /// Always 0 here, as y is never set; Android gives the touch's Y position.
        /// </summary>
        public float GetY() => y;
    }

    public interface IViewParent : Runtime.IJavaObject
    {
        void RequestDisallowInterceptTouchEvent(bool disallowIntercept);
    }

    public enum MeasureSpecMode
    {
        Unspecified = 0,
        Exactly = 1073741824,
        AtMost = -2147483648
    }

    public class View : Java.Lang.Object
    {
        // A measure spec: the mode in the two high bits, the size in pixels in the others.
        public static class MeasureSpec
        {
            public static int MakeMeasureSpec(int size, MeasureSpecMode mode) => (size & 0x3FFFFFFF) | (int)mode;

            public static int GetSize(int measureSpec) => measureSpec & 0x3FFFFFFF;
        }

        public View(Context context)
        {
            Context = context;
        }

        public Context Context { get; }

        public int Id { get; set; } = -1;

        public IViewParent Parent { get; internal set; }

        public bool IsFocused => false;

        public bool LongClickable { get; set; }

        public TextAlignment TextAlignment { get; set; }

        public int MeasuredHeight { get; protected set; }

        public OS.IBinder WindowToken => null;

        public void ClearFocus()
        {
        }

        /// <summary>
        /// Matches the default id -1 too, unlike Android, which gives null for that id.
        /// </summary>
        public virtual T FindViewById<T>(int id) where T : View => Id == id ? this as T : null;

        public void SetBackground(Drawable background)
        {
        }

        public void SetBackgroundColor(Color color)
        {
        }

        public void SetPadding(int left, int top, int right, int bottom)
        {
        }
    }

    public class ViewGroup : View, IViewParent
    {
        readonly List<View> children = new List<View>();

        public ViewGroup(Context context) : base(context)
        {
        }

        /// <summary>
        /// Adds a child that already has a parent, unlike Android, which throws an
        /// IllegalStateException.
        /// </summary>
        public void AddView(View child)
        {
            children.Add(child);
            child.Parent = this;
        }

        public override T FindViewById<T>(int id) => base.FindViewById<T>(id) ?? children.Select(c => c.FindViewById<T>(id)).FirstOrDefault(v => v != null);

        public int ChildCount => children.Count;

        public View GetChildAt(int index) => children[index];

        public virtual bool OnInterceptTouchEvent(MotionEvent ev) => false;

        /// <summary>
        /// Ignored here; Android keeps the request and passes it up to the parent.
        /// </summary>
        public void RequestDisallowInterceptTouchEvent(bool disallowIntercept)
        {
        }
    }

    public interface IWindowManager : Runtime.IJavaObject
    {
        Display DefaultDisplay { get; }
    }

    sealed class WindowManager : Java.Lang.Object, IWindowManager
    {
        public Display DefaultDisplay { get; } = new Display();
    }

    // The headless screen (HeadlessDeviceInfo): 1080x1920 at 3 pixels a unit.
    public sealed class Display : Java.Lang.Object
    {
        internal Display()
        {
        }

        internal const float Density = 3;

        public void GetMetrics(DisplayMetrics outMetrics) => outMetrics.Density = Density;
    }
}
