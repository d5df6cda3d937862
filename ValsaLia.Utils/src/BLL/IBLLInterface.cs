using System.Collections.Generic;
using System.Collections.Specialized;

namespace ValsaLia.Utils.BLL
{
    /// <summary>
    /// 列表数据
    /// </summary>
    public interface IGetListData<T> where T : class, new()
    {
        string QueryCondition { get; set; }
        string OrderBy { get; set; }
        IEnumerable<T> GetList(NameValueCollection form);
        IEnumerable<T> GetPageList(NameValueCollection form, PageInfo PageInfo);
    }

    /// <summary>
    /// 树形列表数据
    /// </summary>
    public interface IGetTreeListData<T> : IGetListData<T> where T : class, new()
    {
        IEnumerable<T> GetTreeList(NameValueCollection form);
    }

    /// <summary>
    /// 详情数据
    /// </summary>
    public interface IGetDetailData<T> where T : class, new()
    {
        T GetData(int id);
        T GetData(string condition, string orderBy, object dbParameters = null);
    }

    /// <summary>
    /// 编辑
    /// </summary>
    public interface IEdit<T> where T : class, new()
    {
        TipsInfo Edit(T tModel);
    }

    /// <summary>
    /// 删除
    /// </summary>
    public interface IDelete<T> where T : class, new()
    {
        TipsInfo Delete(int id);
        TipsInfo Delete(string condition, object paramter);
    }
}
