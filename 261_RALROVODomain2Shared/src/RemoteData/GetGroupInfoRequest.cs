/*
 * Request message describing a group lookup: an optional domain and group Guid, filter and
 * ordering given as key/value pair lists, and a page range. It also holds nullable switches for
 * extra data such as permissions, parent and child trees and domain info, plus a list of
 * application names.
 */
using RALROVO.Domain2.Shared.DataModel;
using System;
using System.Collections.Generic;

namespace RALROVO.Domain2.Shared.RemoteData
{
    public class GetGroupInfoRequest : RequestMessageBase
    {
        // 若为null，则標示為CurUser所屬的Domain。
        public Guid? Domain { get; set; }

        // 为null时，根据Condition获得一批；
        // 不为null时，根据该Guid查找一个；
        // 三者至少指定一个或多个，否则返回空。
        public Guid? Guid { get; set; }

        // 条件
        public List<KeyValuePair<string, object>> Filter { get; set; }

        // 排序
        public List<KeyValuePair<string, object>> OrderBy { get; set; }

        // 从第几条开始 从1开始计数！
        public uint? PageFrom { get; set; }

        // 到第几条结束
        public uint? PageTo { get; set; }

        // 是否返回组别权限
        public bool? IncludingPermission { get; set; }
        public string[] AppNames { get; set; }

        //是否返回父节点树
        public bool? IncludingParentTree { get; set; }

        //父节点树返回类型
        public uint? IncludingParentTreeResultType { get; set; }

        /// <summary>
        /// The values of IncludingParentTreeResultType, written from 410's GetGroupInfo, which flattens the
        /// parent tree for FlatList; Tree (the default, 0) keeps it nested.
        /// </summary>
        public enum IncludingParentTreeResultTypes : uint
        {
            /// <summary>
            /// IncludingParentTreeResultType is declared as uint?, not as this enum, so a caller
            /// stores (uint)IncludingParentTreeResultTypes.FlatList, which is 1, and any other
            /// number is carried as is.
            /// </summary>
            Tree = 0,
            FlatList = 1,
        }


        //是否返回子节点树
        public bool? IncludingChildTree { get; set; }

        public bool? IncludingDomainInfo { get; set; }

        public GetGroupInfoRequest()
            : base()
        {
        }

        /// <summary>
        /// Copies all twelve fields only when otherReq is a GetGroupInfoRequest; for any other
        /// request they all stay null and only the base part is copied.
        /// </summary>
        public GetGroupInfoRequest(RequestMessageBase otherReq)
            : base(otherReq)
        {
            var realReq = otherReq as GetGroupInfoRequest;
            if (realReq != null)
            {
                this.Domain = realReq.Domain;
                this.Guid = realReq.Guid;
                // Filter, OrderBy and AppNames are shared by reference, so editing those
                // collections through either request changes both.
                this.Filter = realReq.Filter;
                this.OrderBy = realReq.OrderBy;
                this.PageFrom = realReq.PageFrom;
                this.PageTo = realReq.PageTo;
                this.IncludingPermission = realReq.IncludingPermission;
                this.AppNames = realReq.AppNames;
                this.IncludingParentTree = realReq.IncludingParentTree;
                this.IncludingParentTreeResultType = realReq.IncludingParentTreeResultType;
                this.IncludingChildTree = realReq.IncludingChildTree;
                this.IncludingDomainInfo = realReq.IncludingDomainInfo;
            }
        }
    }
}
