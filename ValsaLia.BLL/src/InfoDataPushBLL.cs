/*
 * Copies existing info records into columns of type Data, which may belong to other tables, and
 * gives each copy a URL entry that points back to its source record. The public Push reads
 * comma-separated record ids and target column ids from the form data and calls the private Push
 * for each id and column pair. The private Push loads the source row from the table given to the
 * constructor, finds the target column's table, inserts a copy and then adds the URL. An exception
 * stops the loop and its message goes into the returned TipsInfo.
 */
using System;
using ValsaLia.Utils;
using ValsaLia.Common;
using ValsaLia.Utils.ORM;

namespace ValsaLia.BLL
{
    public class InfoDataPushBLL
    {
        private DataBaseContext _DbContext;
        private string _InfoTable;
        private InfoDataBLL _InfoDataBll;
        private ColumnBLL _ColumnBll;
        private InfoTableBLL _InfoTableBll;


        /// <summary>
        /// infoTable is the source table that InfoDataBLL reads pushed records from, and all three
        /// helpers share dbContext.
        /// </summary>
        public InfoDataPushBLL(string infoTable,DataBaseContext dbContext)
        {
            _DbContext = dbContext;
            _InfoTable = infoTable;
            _InfoDataBll = new InfoDataBLL(_InfoTable, _DbContext);
            _ColumnBll = new ColumnBLL(_DbContext);
            _InfoTableBll = new InfoTableBLL(_DbContext);
        }

        /// <summary>
        /// 推送
        /// </summary>
        /// <param name="context"></param>
        /// <returns></returns>
        public TipsInfo Push(MvcControllerContext context)
        {


            TipsInfo tipsInfo = context.TipsInfo;
            System.Collections.Specialized.NameValueCollection formData = context.Data;
            string module = context.Table;

            string pushIds = formData["pushColumnIds"];
            string ids = formData["ids"];

            ids = StringHelper.Unique<int>(ids, "", true);
            pushIds = StringHelper.Unique<int>(pushIds, "", true);

            // When either list is empty, the TipsInfo is returned just as it came from the
            // context.
            if (string.IsNullOrEmpty(ids) || string.IsNullOrEmpty(pushIds))
            {
                return tipsInfo;
            }
            string[] idArr = ids.Split(',');
            string[] pushIdArr = pushIds.Split(',');

            // The try wraps the whole loop, so one bad id or a database error stops every
            // remaining pair, while copies already inserted stay in place.
            try
            {
                foreach (var strId in idArr)
                {
                    foreach (var tatgetColumnId in pushIdArr)
                    {
                        // ids "3,5" with column ids "7" give the pairs (3,7) and (5,7), and a pair
                        // with a zero or negative value is skipped.
                        int id = int.Parse(strId);
                        int colId = int.Parse(tatgetColumnId);
                        if (colId > 0 && id > 0)
                        {
                            // module is used only in the URL text, and the row itself is read from
                            // _InfoTable.
                            Push(module, id, colId);
                        }
                    }

                }
            }
            catch (Exception ex)
            {
                tipsInfo.State = 0;
                tipsInfo.Msg = ex.Message;
            }
            return tipsInfo;

        }

        /// <summary>
        /// 推送
        /// </summary>
        /// <param name="table"></param>
        /// <param name="id"></param>
        /// <param name="tatgetColumnId"></param>
        private void Push(string table, int id, int tatgetColumnId)
        {
            dynamic dr = _InfoDataBll.GetData(id, "*");
            if (dr == null)
            {
                return;
            }
            dynamic tarColumn = _ColumnBll.GetData(tatgetColumnId);
            // A missing column, or one whose ColumnType is not ColumnTypeEnum.Data, ends the push
            // without an error.
            if (tarColumn == null||(byte)tarColumn.ColumnType!=(int)ColumnTypeEnum.Data)
            {
                return;
            }
            int tarTableId = tarColumn.TableId;
            string tarTable = _InfoTableBll.GetTableName(tarTableId);
            if (tarTable == null)
            {
                return;
            }

            // The copy takes the source's flags, author, title and content, and it always gets the
            // target column id and isOnline set to 1.
            DbKeyValueList data = new DbKeyValueList();

            data.Add("state", dr.State);
            data.Add("isGood", dr.IsGood);
            data.Add("isHot", dr.IsHot);
            data.Add("isTop", dr.IsTop);
            data.Add("publishFrom", dr.PublishFrom);
            data.Add("hasThumbnail", dr.HasThumbnail);
            data.Add("uid", dr.Uid);
            data.Add("username", dr.Username);
            data.Add("title", dr.Title);
            data.Add("thumbnail", dr.Thumbnail);
            data.Add("content", dr.Content);
            data.Add("thedate", dr.Thedate);
            data.Add("columnId", tatgetColumnId);
            data.Add("isOnline", 1);

            int newId = DbDataBasicMethod.Insert(_DbContext, tarTable, data,true);
            // Only a positive result from Insert is taken as the new row's id, and only then is a
            // URL added.
            if (newId > 0)
            {
                //添加URL
                string url = "{" + table + ":" + id + "}";
       
                InfoDataUrlBLL infoDataUrlBll = new InfoDataUrlBLL(tarTable,_DbContext);
                infoDataUrlBll.Add(newId, url,"");
            }

        }




    }


}
