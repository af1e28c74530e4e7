<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="ScanningExclusions.aspx.cs" Inherits="Scanning_ScanningMethods_ScanningExclusions" %>
<%@ Import Namespace="System.Data" %>
<table>
<thead>
    <th>Icon</th>
    <th>Exclution Name</th>
    <th>Targeted exclusion</th>
    <th>Comment</th>
<th class="dummy excludeMultipleServers">&nbsp;</th>
<th class="dummy excludeMultipleServers">&nbsp;</th>
<th class="dummy secondlast">&nbsp;</th>
    <th>&nbsp;</th>
</thead>
    <tbody style="width: 100%;">

         <%  foreach (System.Data.DataRow row in IpExclude.Rows)
                     {
                     System.Data.DataTable ScanningServersTable = LS.DB.ExecuteDataset("SELECT * FROM tsysIPExclude WHERE IPaddress=@p1", LS.DB.NewDBParameter("@p1", row["IPaddress"]));
                     List<string> ScanningServerNames = new List<string>();

                     if (Servers.Rows.Count == ScanningServersTable.Rows.Count)
                     {
                         ScanningServerNames.Add("All Scanningservers");
                     }
                     else
                     {
                         foreach (DataRow ScanningServersRow in ScanningServersTable.Rows)
                         {
                             ScanningServerNames.Add(ScanningServersRow["Servername"].ToString());
                         }
                     }


                    %>
        <tr>
            <td ><img src="<%=LS.General.PathPrefix() %>images/network.gif" width="16" height="16" /></td>
            <td class="lock" axis="typeexclusion" ><%:           (row["Ipaddress"].ToString().Contains('-') ? "IP Range" : "IP Address")%></td>
            <td class="required lock" axis="Type"><%:row["Ipaddress"].ToString()%></td>
            <td axis="Comment" class="lock"><%:row["Comment"].ToString()%></td>
            <td class="lock excludeMultipleServers" axis="ScanningServer"><%:String.Join(", ", ScanningServerNames)%></td>
            <td class="dummy" axis="eventid"></td>
            <td class="lock excludeMultipleServers"><a href="#" class="changeExclusionServers" title="Change targeted scanningservers" data-type="4"><img src="<%=LS.General.PathPrefix() %>images/server_edit.png" /></a></td>
            <td style="text-align: center;" class="secondlast"><a href="#" class="delExclude" data-type="4"><img src="<%=LS.General.PathPrefix() %>images/delete16.png" /></a></td>
        </tr>
        <% } %>

        <%  foreach (System.Data.DataRow row in Donotscan.Rows)
                     {
                         System.Data.DataTable ScanningServersTable = LS.DB.ExecuteDataset("SELECT * FROM TsysDonotscan WHERE AssetName=@p1", LS.DB.NewDBParameter("@p1", row["AssetName"]));
                         List<string> ScanningServerNames = new List<string>();

                         if (Servers.Rows.Count == ScanningServersTable.Rows.Count)
                         {
                             ScanningServerNames.Add("All Scanningservers");
                         }
                         else
                         {
                             foreach (DataRow ScanningServersRow in ScanningServersTable.Rows)
                             {
                                 ScanningServerNames.Add(ScanningServersRow["Servername"].ToString());
                             }
                         }

%>
        <tr>
            <td ><img src="<%=LS.General.PathPrefix() %>images/cok.png" width="16" height="16" /></td>
            <td class="lock" axis="typeexclusion" >Windows Computer</td>
            <td class="lock required netbios" axis="Type"><%:row["AssetName"].ToString()%></td>
            <td axis="Comment" class="lock"><%:row["Comment"].ToString()%></td>
            <td class="lock excludeMultipleServers" axis="ScanningServer"><%:String.Join(", ", ScanningServerNames)%></td>
            <td class="dummy" axis="eventid"></td>
            <td class="lock excludeMultipleServers"><a href="#" class="changeExclusionServers" title="Change targeted scanningservers" data-type="1"><img src="<%=LS.General.PathPrefix() %>images/server_edit.png" /></a></td>
            <td style="text-align: center;" class="secondlast"><a href="#" class="delExclude" data-type="1"><img src="<%=LS.General.PathPrefix() %>images/delete16.png" /></a></td>
        </tr>
        <% } %>

        <%  foreach (System.Data.DataRow row in ExcludeDomain.Rows)
                     {
                     System.Data.DataTable ScanningServersTable = LS.DB.ExecuteDataset("SELECT * FROM tsysDomainExclude WHERE DomainName=@p1", LS.DB.NewDBParameter("@p1", row["DomainName"]));
                     List<string> ScanningServerNames = new List<string>();

                     if (Servers.Rows.Count == ScanningServersTable.Rows.Count)
                     {
                         ScanningServerNames.Add("All Scanningservers");
                     }
                     else
                     {
                         foreach (DataRow ScanningServersRow in ScanningServersTable.Rows)
                         {
                             ScanningServerNames.Add(ScanningServersRow["Servername"].ToString());
                         }
                     }

%>
        <tr>
            <td ><img src="<%=LS.General.PathPrefix() %>images/domain.gif" width="16" height="16" /></td>
            <td class="lock" axis="typeexclusion" >Domain</td>
            <td class="lock required domain" axis="Type"><%:row["DomainName"].ToString()%></td>
            <td axis="Comment" class="lock"><%:row["Comment"].ToString()%></td>
            <td class="lock excludeMultipleServers" axis="ScanningServer"><%:String.Join(", ", ScanningServerNames)%></td>
            <td class="dummy" axis="eventid"></td>
            <td class="lock excludeMultipleServers"><a href="#" class="changeExclusionServers" title="Change targeted scanningservers" data-type="2"><img src="<%=LS.General.PathPrefix() %>images/server_edit.png" /></a></td>
            <td style="text-align: center;" class="secondlast"><a href="#" class="delExclude" data-type="2"><img src="<%=LS.General.PathPrefix() %>images/delete16.png" /></a></td>
        </tr>
        <% } %>

         <%  foreach (System.Data.DataRow row in ExcludeType.Rows)
                     {
                     System.Data.DataTable ScanningServersTable = LS.DB.ExecuteDataset("SELECT * FROM tsysAssetTypeExclude WHERE AssetType=@p1", LS.DB.NewDBParameter("@p1", row["AssetType"]));
                     List<string> ScanningServerNames = new List<string>();

                     if (Servers.Rows.Count == ScanningServersTable.Rows.Count)
                     {
                         ScanningServerNames.Add("All Scanningservers");
                     }
                     else
                     {
                         foreach (DataRow ScanningServersRow in ScanningServersTable.Rows)
                         {
                             ScanningServerNames.Add(ScanningServersRow["Servername"].ToString());
                         }
                     }

%>
        <tr>
            <td ><img src='<%=LS.General.PathPrefix() %>images/<%:row["AssetTypeIcon16"].ToString()%>' width="16" height="16" /></td>
            <td class="lock" axis="typeexclusion" >Assettype</td>
            <td class="lock required domain" axis="Type"><%:row["AssetTypename"].ToString()%></td>
            <td axis="Comment" class="lock"><%:row["Comment"].ToString()%></td>
            <td class="lock excludeMultipleServers" axis="ScanningServer"><%:String.Join(", ", ScanningServerNames)%></td>
            <td class="dummy" axis="eventid"></td>
            <td class="lock excludeMultipleServers"><a href="#" class="changeExclusionServers" title="Change targeted scanningservers" data-type="3"><img src="<%=LS.General.PathPrefix() %>images/server_edit.png" /></a></td>
            <td style="text-align: center;" class="secondlast"><a href="#" class="delExclude" data-type="3"><img src="<%=LS.General.PathPrefix() %>images/delete16.png" /></a></td>
        </tr>
        <% } %>


        <%  foreach (System.Data.DataRow row in EventIgnore.Rows)
                {%>
        <tr>
            <td ><img src='<%=LS.General.PathPrefix() %>images/bugsmall.png' width="16" height="16" /></td>
            <td class="lock" axis="typeexclusion" >Eventsource - Eventid</td>
            <td class="lock required eventignore" axis="Type"><%:row["Sourcename"].ToString()%>     <%:row["Eventcode"].ToString()%></td> 
            <td axis="Comment" class="lock"><%:row["Comment"].ToString()%></td>
            <td class="lock excludeMultipleServers" axis="ScanningServer">All Scanningservers</td>
            <td class="dummy" axis="eventid"><%:row["IgnoreID"].ToString()%></td>
            <td class="lock excludeMultipleServers">&nbsp;</td>
            <td style="text-align: center;" class="secondlast"><a href="#" class="delExclude" data-type="5"><img src="<%=LS.General.PathPrefix() %>images/delete16.png" /></a></td>
        </tr>
        <% } %>
        <tr class="dummy">
                <td ><img src="<%=LS.General.PathPrefix() %>images/add.gif" width="12" height="12" /></td>
            <td class="lock" style="width: 50px;" ><select  class="lock" id="typeexclusion">
                                                              <option selected="selected" value="4">Computer IP/IP Range exluded</option>
                        <option value="1">Computer name excluded</option>
                        <option value="2">Domain excluded</option>
                                                             <option value="3">Assettype excluded</option>
                        <option value="5">Event Messages excluded</option>

 </select></td>
            <td class="lock IPaddress"  ><input style="width:80%;" type="text" value="" id="Type"  /> </td>
            <td axis="Comment lock" ><input style="width:80%;" type="text" value="" id="Comment"  /> </td>
            <td class="lock excludeMultipleServers"  > <input style="width:100%;" type="button" id="btnSelectScanningserver" class="button topMargin5px" value="Targeted scanningservers" /> </td>
            <td class="dummy" axis="eventid"></td>
            <td axis="Comment lock" >&nbsp; </td>
            <td style="text-align: center;" class="secondlast"><a href="#"><img src="<%=LS.General.PathPrefix() %>images/delete16.png" /></a></td>
        </tr>
    </tbody>
</table>
<input type="hidden" id="exclusionsCount" value="<%=IpExclude.Rows.Count + EventIgnore.Rows.Count + ExcludeType.Rows.Count + ExcludeDomain.Rows.Count + Donotscan.Rows.Count%>"/>
