/*
 * Holds paging state. The setters replace zero or negative values, storing 15 for PageSize and 1
 * for CurrentPage. PageCount is not derived here and stays 1 until it is set.
 */
using System;

namespace ValsaLia.Utils
{
    [Serializable]
    public class PageInfo
    {

        /// <summary>
        /// 页大小
        /// </summary>
        public int PageSize
        {
            get
            {
                return _PageSize;
            }
            set
            {
                // For example, PageSize = 0 or -5 stores 15, while PageSize = 30 stores 30.
                if (value <= 0)
                {
                    _PageSize = 15;
                }
                else
                {
                    _PageSize = value;
                }
            }
        }

        /// <summary>
        /// 总记录数
        /// </summary>
        public int RecordCount { get; set; }

        /// <summary>
        /// 当前页码
        /// </summary>
        public int CurrentPage
        {
            get { return _CurrentPage; }
            set
            {
                // Page numbers start at 1, so a value of 0 or less stores 1.
                if (value <= 0)
                {
                    _CurrentPage = 1;
                }
                else
                {
                    _CurrentPage = value;
                }
            }
        }

        /// <summary>
        /// 总页数 前台计算
        /// </summary>
        public int PageCount { get; set; } = 1;

        private int _CurrentPage = 1;
        private int _PageSize = 15;
    }

}
