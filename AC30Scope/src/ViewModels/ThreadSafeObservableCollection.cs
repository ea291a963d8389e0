using System.Collections.ObjectModel;
using System.Windows.Threading;

namespace AC30Scope.ViewModels
{
    /// <summary>
    /// Observable collection that makes every change on the dispatcher thread it was created on,
    /// so scope threads can add to it while views are bound to it.
    /// </summary>
    public class ThreadSafeObservableCollection<T> : ObservableCollection<T>
    {
        private readonly Dispatcher dispatcher;

        public ThreadSafeObservableCollection()
        {
            // The dispatcher of the creating thread is captured here, so this collection must be
            // built on the thread that owns the views.
            this.dispatcher = Dispatcher.CurrentDispatcher;
        }

        protected override void ClearItems()
        {
            if (this.dispatcher.CheckAccess())
                base.ClearItems();
            else
                this.dispatcher.Invoke(() => base.ClearItems());
        }

        protected override void InsertItem(int index, T item)
        {
            if (this.dispatcher.CheckAccess())
                base.InsertItem(index, item);
            else
                this.dispatcher.Invoke(() => base.InsertItem(index, item));
        }

        protected override void MoveItem(int oldIndex, int newIndex)
        {
            if (this.dispatcher.CheckAccess())
                base.MoveItem(oldIndex, newIndex);
            else
                this.dispatcher.Invoke(() => base.MoveItem(oldIndex, newIndex));
        }

        protected override void RemoveItem(int index)
        {
            if (this.dispatcher.CheckAccess())
                base.RemoveItem(index);
            else
                this.dispatcher.Invoke(() => base.RemoveItem(index));
        }

        protected override void SetItem(int index, T item)
        {
            if (this.dispatcher.CheckAccess())
                base.SetItem(index, item);
            else
                this.dispatcher.Invoke(() => base.SetItem(index, item));
        }
    }
}
