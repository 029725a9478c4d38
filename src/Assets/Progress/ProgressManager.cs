/*
 * ProgressInit builds the startup sequence in a fixed order and starts it. ProgressList runs one
 * step at a time. Each step's End calls Next, which removes the head of the list and starts it,
 * until the list is empty.
 */
using System.Collections.Generic;
namespace Assets.Progress
{
    public class ProgressInit
    {
        private static ProgressList mGameStart;

        public static void Run()
        {
            mGameStart = new ProgressList();
            // Order matters. LoadingUIInitProgress initialises the LoadingUI that
            // LoadingDllProgress later updates.
            mGameStart.Add(new SetPathProgress());
            mGameStart.Add(new LoadingUIInitProgress());
            mGameStart.Add(new SetCDNPathProgress());
            mGameStart.Add(new UnpackDllProgress());
            mGameStart.Add(new LoadingDllProgress());
            mGameStart.Start();
        }   
    }

    public class ProgressList
    {
        private AbsProgress m_curProgress;
        private List<AbsProgress> m_list = new List<AbsProgress>();

        public ProgressList()
        {
        }

        public void Start()
        {
            // Ignored while a step is running, so the chain cannot be started twice.
            if (this.m_curProgress != null)
            {
                return;
            }
            this.Next();
        }

        /// <summary>
        /// 把步骤加入列表
        /// </summary>
        /// <param name="_item"></param>
        public void Add(AbsProgress _item)
        {
            if (_item == null)
            {
                return;
            }
            // Binding Next as the end callback is what moves the list forward.
            _item.SetEndCallback(this.Next);
            this.m_list.Add(_item);
        }

        /// <summary>
        /// 转入下一个步骤
        /// </summary>
        protected void Next()
        {
            if (this.m_list.Count <= 0)
            {
                // Clearing the current step lets Start run again after the list has finished.
                this.m_curProgress = null;
                return;
            }
            this.m_curProgress = this.m_list[0];
            // Removing the step before its Start runs means a step that calls End synchronously
            // moves cleanly to the following one, recursively.
            this.m_list.RemoveAt(0);
            this.m_curProgress.Start();
        }
    }
}
