// Stand-in for the DispatcherQueue extensions of CommunityToolkit.WinUI, a package that NuGet does
// not serve here. It holds only the two EnqueueAsync forms that MainWindow calls: each runs the
// delegate on the queue's thread and returns a Task that ends when the delegate (and the Task it
// returns) has finished, faulting with its exception or when the queue does not take the item.
using System;
using System.Threading.Tasks;
using Microsoft.UI.Dispatching;

namespace CommunityToolkit.WinUI
{
    public static class DispatcherQueueExtensions
    {
        public static Task EnqueueAsync(this DispatcherQueue dispatcher, Action function)
        {
            return dispatcher.EnqueueAsync(() =>
            {
                function();
                return Task.CompletedTask;
            });
        }

        public static Task EnqueueAsync(this DispatcherQueue dispatcher, Func<Task> function)
        {
            var conclusao = new TaskCompletionSource();
            bool aceito = dispatcher.TryEnqueue(async () =>
            {
                try
                {
                    await function();
                    conclusao.SetResult();
                }
                catch (Exception ex)
                {
                    conclusao.SetException(ex);
                }
            });

            if (!aceito)
                conclusao.SetException(new InvalidOperationException("A DispatcherQueue não aceitou o item."));

            return conclusao.Task;
        }
    }
}
