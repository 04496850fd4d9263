/*
 * Reads XML key settings in which a root element holds category elements (CATEGORY_NAME attribute)
 * containing ITEM elements, possibly nested, each with KEY_INFO children that carry a start date,
 * an end date and key text. FindEncryptionKey picks, for a category and item, the KEY_INFO whose
 * date range contains today; FindDecryptionKey then looks in a second document for the KEY_INFO of
 * the same item whose start date equals that key's start date. Other helpers list categories and
 * child items, count items, map user names to passwords, merge user documents by USER_NAME, and
 * strip ITEM elements that are not visible while promoting their child items. Every attribute read
 * goes through GetPropertyValue, which matches attribute names case-insensitively. File and
 * embedded-resource readers return raw bytes, and the registry helpers store values under
 * uppercased names in subKey below baseRegistryKey.
 */
using System;
using System.IO;
using System.Xml;

namespace CryptionTool {
    public partial class MainForm :System.Windows.Forms.Form {

        //// 暗号化キー取得・設定
        private KeyInfo FindEncryptionKey(XmlNode userNode, NodeInfo ni) {
            // Returns null only when userNode is null; otherwise a KeyInfo is always returned, and
            // if no category or in-range key matched, its EncryptionKey is left unset, so callers
            // must check it.
            KeyInfo retKi = null;
            string validPeriod=null;
            string curDate=null;
            bool exitFlg=false;

            try {
                // userNode is one user's element, whose children are the category elements
                // searched below.
                if(userNode==null) return null;

                retKi=new KeyInfo();
                XmlNodeList xnl = userNode.ChildNodes;
                foreach(XmlNode xn in xnl) {
                    // GetPropertyValue returns null for a child without CATEGORY_NAME, so Equals
                    // then throws NullReferenceException and the empty catch returns whatever
                    // KeyInfo has been filled so far.
                    if(GetPropertyValue(xn,"CATEGORY_NAME").Equals(ni.Category)) {
                        validPeriod=GetPropertyValue(xn,"VALID_PERIOD");
                        if(validPeriod==null) validPeriod="0";
                        // Today as yyyyMMdd, so it can be compared as an integer with
                        // KEY_START_DATE and KEY_END_DATE, which must use the same eight-digit
                        // form.
                        curDate=DateTime.Now.ToString("yyyyMMdd");
                        RecursionSearchEncryptionKey(xn,ni,curDate,ref retKi,ref exitFlg);

                        // These copies run after the search whether or not an in-range key was
                        // found.
                        retKi.ValidPeriod=validPeriod;
                        retKi.ExeEncryptionKey=ni.ExeEncryptionKey;
                        retKi.EncrypedExeFileId=ni.EncrypedExeFileId;
                        retKi.EncryptionKeyType=ni.EncryptionKeyType;
                        retKi.EncrypedExeFileIdValue=ni.EncrypedExeFileIdValue;

                        retKi.Category=ni.Category;
                        retKi.ItemName=ni.ItemName;
                        // IsAuthorization stays null when no KEY_INFO matched; the default gives
                        // callers a string in every case where the category matched.
                        if(retKi.IsAuthorization==null) retKi.IsAuthorization="false";
                        // Only the first category element with the requested name is used.
                        break;
                    }
                }
            } catch (Exception ) {
            }
            return retKi;
        }
        private void RecursionSearchEncryptionKey(XmlNode xn,NodeInfo ni,string curDate,ref KeyInfo ki,ref bool exitFlg) {
            if(exitFlg) return;
            // Descends only through ITEM elements, because the recursive call sits inside the ITEM
            // check; KEY_INFO and other children are read but never recursed into.
            if(xn.HasChildNodes) {
                XmlNodeList xnl = xn.ChildNodes;
                foreach(XmlNode xnLeaf in xnl) {
                    /// <ITEM> tag
                    if("ITEM".Equals(xnLeaf.Name.Trim().ToUpper())) {
                        // The attribute name is found case-insensitively, but the ITEM_NAME value
                        // must equal ni.ItemName exactly, including case.
                        if(ni.ItemName.Equals(GetPropertyValue(xnLeaf,"ITEM_NAME"))) {
                            // set ki as return parameter
                            XmlNodeList xnList1 = xnLeaf.ChildNodes;
                            foreach(XmlNode xnAgent in xnList1) {
                                /// <KEY_INFO> tag
                                if("KEY_INFO".Equals(xnAgent.Name.Trim().ToUpper())) {
                                    /// set needsAuthentication and set default value(false)
                                    string needsAuthentication=GetPropertyValue(xnAgent,"needsAuthentication");
                                    // Only the exact text "1" means authentication is needed; a
                                    // missing attribute or any other value gives "false".
                                    if(needsAuthentication==null) {
                                        needsAuthentication="false";
                                    } else if(needsAuthentication.Equals("1")){
                                        needsAuthentication="true";
                                    } else {
                                        needsAuthentication="false";
                                    }
                                    // With these empty defaults, a KEY_INFO lacking a start or end
                                    // date makes int.Parse throw FormatException, which ends the
                                    // whole lookup in the caller's catch.
                                    string startDate="";
                                    string endDate="";
                                    string encryptionKey="";
                                    XmlNodeList xnList2 = xnAgent.ChildNodes;
                                    /// KeyStartDate KeyEndDate EncryptionKey tag
                                    foreach(XmlNode ct in xnList2) {
                                        if("KEY_START_DATE".Equals(ct.Name.Trim().ToUpper())) {
                                            startDate=ct.InnerText;
                                        } else if("KEY_END_DATE".Equals(ct.Name.Trim().ToUpper())) {
                                            endDate=ct.InnerText;
                                        } else if("ENCRYPTION_KEY".Equals(ct.Name.Trim().ToUpper())) {
                                            encryptionKey=ct.InnerText;
                                        }
                                    }
                                    // date check
                                    if(int.Parse(curDate)>=int.Parse(startDate)   
                                        && int.Parse(curDate)<=int.Parse(endDate)) {
                                        // The range is inclusive at both ends, and the first
                                        // KEY_INFO of this item whose range holds today is taken.
                                        ki.EncryptionKey = encryptionKey;
                                        ki.KeyStartDate = startDate;
                                        ki.KeyEndDate = endDate;
                                        // DISABLE_DECRYPT comes from the ITEM element, not from
                                        // KEY_INFO, and stays null when the attribute is absent.
                                        ki.DisableDecrypt = GetPropertyValue(xnLeaf,"DISABLE_DECRYPT");
                                        exitFlg=true;
                                        ki.IsAuthorization = needsAuthentication;
                                        // Returning here skips the recursive descent into this
                                        // item's nested ITEM elements.
                                        return;
                                    }
                                }
                            }
                        }
                        // Runs for every ITEM, including a matching one with no in-range key, so
                        // nested ITEM elements with the same ITEM_NAME are searched as well.
                        RecursionSearchEncryptionKey(xnLeaf,ni,curDate,ref ki,ref exitFlg);
                        if(exitFlg) return;
                    }
                }
            }
        }

        /// <summary>復号化キー取得 on the occasion of single file
        /// </summary>
        //暗号化→復号化 暗号化キーから復号化キーを検索し取得
        private KeyInfo FindDecryptionKey(XmlNode systemNode,KeyInfo ki) {
            // systemNode is a document root whose children are category elements; ki supplies
            // Category, ItemName and the KeyStartDate that picks the KEY_INFO.
            KeyInfo retKi = null;
            string validPeriod=null;
            bool exitFlg=false;

            try {
                if(systemNode==null) return null;

                retKi=new KeyInfo();
                XmlNodeList xnl = systemNode.ChildNodes;
                foreach(XmlNode xn in xnl) {
                    // A category element without CATEGORY_NAME throws here, and the catch turns
                    // that into a null result.
                    if(GetPropertyValue(xn,"CATEGORY_NAME").Equals(ki.Category)) {
                        validPeriod=GetPropertyValue(xn,"VALID_PERIOD");
                        if(validPeriod==null) validPeriod="0";
                        RecursionSearchDecryptionKey(xn,ki,ref retKi,ref exitFlg);

                        // ValidPeriod is set even when no KEY_INFO matched; the null check after
                        // the try decides what the caller receives.
                        retKi.ValidPeriod=validPeriod;
                        break;
                    }
                }
            } catch (Exception ) {
                return null;
            }
            // A null EncryptionKey means no category or KEY_INFO matched, so the caller gets null
            // instead of a partly filled KeyInfo.
            if(retKi.EncryptionKey==null) retKi=null;
            return retKi;
        }
        /// <summary>復号化キー取得 on the occasion of single user
        /// </summary>
        //暗号化→復号化 暗号化キーから復号化キーを検索し取得
        private KeyInfo FindDecryptionKey(KeyInfo ki) {
            // Same lookup against the root of singleUserXmlDoc, but this overload returns the
            // KeyInfo even when nothing matched, so callers must check EncryptionKey themselves.
            KeyInfo retKi = null;
            string validPeriod = null;
            bool exitFlg = false;

            try {
                // singleUserXmlDoc is a form field; null means no single-user document is loaded,
                // and the result is null.
                if(singleUserXmlDoc == null)
                    return null;

                retKi = new KeyInfo();
                XmlNode systemNode = this.singleUserXmlDoc.DocumentElement;
                XmlNodeList xnl = systemNode.ChildNodes;
                foreach(XmlNode xn in xnl) {
                    if(GetPropertyValue(xn, "CATEGORY_NAME").Equals(ki.Category)) {
                        validPeriod = GetPropertyValue(xn, "VALID_PERIOD");
                        if(validPeriod == null)
                            validPeriod = "0";
                        RecursionSearchDecryptionKey(xn, ki, ref retKi, ref exitFlg);

                        retKi.ValidPeriod = validPeriod;
                        break;
                    }
                }
            } catch(Exception ) {
                return null;
            }
            return retKi;
        }
        /// <summary>復号化キー取得
        /// </summary>
        private void RecursionSearchDecryptionKey(XmlNode xn,KeyInfo ki,ref KeyInfo retKi,ref bool exitFlg) {
            if(exitFlg) return;
            if(xn.HasChildNodes) {
                XmlNodeList xnl = xn.ChildNodes;
                foreach(XmlNode xnLeaf in xnl) {
                    /// <ITEM>タグ
                    if("ITEM".Equals(xnLeaf.Name.Trim().ToUpper())) {
                        if(ki.ItemName.Equals(GetPropertyValue(xnLeaf,"ITEM_NAME"))) {
                            // set retKi
                            retKi.DisableDecrypt="false";
                            retKi.IsEditable="false";
                            // Attribute names are trimmed and compared in upper case, while values
                            // are copied unchanged, so DISABLE_DECRYPT="1" stays "1" rather than
                            // becoming "true".
                            for(int i=0;i<xnLeaf.Attributes.Count;i++) {
                                if("DISABLE_DECRYPT".Equals(xnLeaf.Attributes.Item(i).Name.Trim().ToUpper())) {
                                    retKi.DisableDecrypt= xnLeaf.Attributes.Item(i).Value;
                                }
                                if("ISEDITABLE".Equals(xnLeaf.Attributes.Item(i).Name.Trim().ToUpper())) {
                                    retKi.IsEditable= xnLeaf.Attributes.Item(i).Value;
                                }
                            }
                            // 暗号化キー取得
                            XmlNodeList xnList1 = xnLeaf.ChildNodes;
                            foreach(XmlNode xnAgent in xnList1) {
                                //<KEY_INFO> タグ
                                if("KEY_INFO".Equals(xnAgent.Name.Trim().ToUpper())) {
                                    /// set needsAuthentication and set default value(false)
                                    string needsAuthentication=GetPropertyValue(xnAgent,"needsAuthentication");
                                    if(needsAuthentication==null) {
                                        needsAuthentication="false";
                                    } else if(needsAuthentication.Equals("1")){
                                        needsAuthentication="true";
                                    } else {
                                        needsAuthentication="false";
                                    }
                                    string startDate="";
                                    string endDate="";
                                    string encryptionKey="";
                                    XmlNodeList xnList2 = xnAgent.ChildNodes;
                                    // KeyStartDate KeyEndDate KeyEnryptionKey タグ
                                    foreach(XmlNode ct in xnList2) {
                                        if("KEY_START_DATE".Equals(ct.Name.Trim().ToUpper())) {
                                            startDate=ct.InnerText;
                                        } else if("KEY_END_DATE".Equals(ct.Name.Trim().ToUpper())) {
                                            endDate=ct.InnerText;
                                        } else if("ENCRYPTION_KEY".Equals(ct.Name.Trim().ToUpper())) {
                                            encryptionKey=ct.InnerText;
                                        }
                                    }
                                    // 終了処理(KeyStartDateの値と鍵検索時の日付が一致した場合)
                                    if(int.Parse(ki.KeyStartDate)==int.Parse(startDate)) {
                                        // ki:変数は引数のKeyInfoオブジェクト:この変数は引数
                                        retKi.Category=ki.Category;
                                        // The decryption key is chosen by start date alone, not by
                                        // today's date or the end date, so data encrypted with a
                                        // key can still find it here after its end date; a null
                                        // ki.KeyStartDate throws and the caller returns null.
                                        retKi.EncryptionKey=encryptionKey;
                                        retKi.KeyStartDate=startDate;
                                        retKi.KeyEndDate=endDate;
                                        // Category and ItemName are taken from the argument, not
                                        // from the XML.
                                        retKi.ItemName=ki.ItemName;
                                        exitFlg=true;
                                        retKi.IsAuthorization = needsAuthentication;
                                        return;
                                    }
                                }
                            }
                        }
                        // As in the encryption search, nested ITEM elements are searched even
                        // below a matching item that had no KEY_INFO with the same start date.
                        RecursionSearchDecryptionKey(xnLeaf,ki,ref retKi,ref exitFlg);
                        if(exitFlg) return;
                    }
                }
            }
        }

        //クライアントからアイテム数を取得
        private NodeInfo[] GetChildNodes(XmlDocument xmlDoc,NodeInfo ni) {
            // Returns the direct child items of the item named by ni, within ni.Category; null
            // when the document is null, nothing matched, the array is empty, or any exception
            // occurs.
            bool exitFlg = false;
            NodeInfo[] arrNi = null;

            try {
                if(xmlDoc == null) {
                    return null;
                }
                XmlNode systemNode = xmlDoc.DocumentElement;
                XmlNodeList xnl = systemNode.ChildNodes;
                foreach(XmlNode xn in xnl) {
                    // There is no break, so every category element with this name is searched until
                    // one holds the item; exitFlg then ends the search in the later ones.
                    if(GetPropertyValue(xn,"CATEGORY_NAME").Equals(ni.Category)) {
                        RecursionSearchChildNodes(xn,ni,ref arrNi,ref exitFlg);
                    }
                }
            } catch (Exception ) {
                return null;
            }
            // An empty array becomes null, so callers need test only for null.
            if(arrNi!=null && arrNi.Length==0) arrNi=null;
            return arrNi;
        }
        //子ノードのItemNameのリストを取得
        private void RecursionSearchChildNodes(XmlNode xn,NodeInfo ni,ref NodeInfo[] arrNi,ref bool exitFlg) {
            if(exitFlg) return;
            if(xn.HasChildNodes) {
                int j;
                XmlNodeList xnl = xn.ChildNodes;
                foreach(XmlNode xnLeaf in xnl) {
                    if("ITEM".Equals(xnLeaf.Name.Trim().ToUpper())) {
                        if(ni.ItemName.Equals(GetPropertyValue(xnLeaf,"ITEM_NAME"))) {
                            // SelectNodes("ITEM") returns only direct ITEM children of the matched
                            // item, so deeper items are not listed.
                            XmlNodeList childItems = xnLeaf.SelectNodes("ITEM");
                            // The array is sized for all direct ITEM children, but children
                            // without attributes are skipped without advancing j, so trailing
                            // slots stay null; for children A, bare B and C the result is [A, C,
                            // null].
                            arrNi = new NodeInfo[childItems.Count];
                            j=0;
                            foreach (XmlNode xnChildItem in childItems) {
                                if(0 != xnChildItem.Attributes.Count) { //==0の時は飛ばす
                                    arrNi[j] = new NodeInfo();
                                    arrNi[j].Category=ni.Category;
                                    arrNi[j].ItemName=GetPropertyValue(xnChildItem,"ITEM_NAME");
                                    arrNi[j].DisableDecrypt="false";
                                    arrNi[j].IsEditable="false";
                                    for(int i=0;i<xnChildItem.Attributes.Count;i++) {
                                        if("DISABLE_DECRYPT".Equals(xnChildItem.Attributes.Item(i).Name.Trim().ToUpper())) {
                                            // Read through GetPropertyValue, so attribute
                                            // spellings such as IsEditable and ISEDITABLE both
                                            // match.
                                            arrNi[j].DisableDecrypt = GetPropertyValue(xnChildItem,"DISABLE_DECRYPT");
                                        }
                                        if("ISEDITABLE".Equals(xnChildItem.Attributes.Item(i).Name.Trim().ToUpper())) {
                                            arrNi[j].IsEditable = GetPropertyValue(xnChildItem,"isEditable");
                                        }
                                    }
                                    j++;
                                }
                            }
                            // Returning here stops the recursion into this item's children once
                            // its list is built.
                            exitFlg=true;
                            return;
                        }
                        RecursionSearchChildNodes(xnLeaf,ni,ref arrNi,ref exitFlg);
                        if(exitFlg) return;
                    }
                }
            }
        }

        //カテゴリ名取得
        private string[] GetCategories(XmlDocument xmlDoc) {
            // One entry per direct child of the root, in document order; non-element children such
            // as comments, and elements without CATEGORY_NAME, give null entries.
            string[] categories=null;
            int ctn=0;

            try {
                if(xmlDoc == null) {
                    return null;
                }
                XmlNode systemNode = xmlDoc.DocumentElement;
                XmlNodeList xnl = systemNode.ChildNodes;
                categories =new string[xnl.Count];
                foreach(XmlNode xn in xnl) {
                    categories[ctn] = GetPropertyValue(xn,"CATEGORY_NAME");
                    ctn++;
                }
            } catch (Exception ) {
                return null;
            }
            return categories;
        }
        //子ノードのItemNameのリストを取得
        private NodeInfo[] GetChildNodesOfCategory(XmlDocument xmlDoc,string category) {
            // Returns null when the document is null, when no category has this name, or on any
            // exception; returns an empty array when the category has children but none are ITEM
            // elements.
            NodeInfo[] arrNi=null;
            int ctn=0;

            try {
                if(xmlDoc == null) {
                    return null;
                }
                XmlNode systemNode = xmlDoc.DocumentElement;
                XmlNodeList xnl = systemNode.ChildNodes;
                foreach(XmlNode xn in xnl) {
                    // category.Equals is called first, so a null category throws and the catch
                    // returns null.
                    if(category.Equals(GetPropertyValue(xn,"CATEGORY_NAME")) && xn.HasChildNodes) {
                        // Only direct ITEM children of the category are listed, and unlike
                        // RecursionSearchChildNodes, items without attributes still get an entry,
                        // so no slot stays null.
                        XmlNodeList childItems = xn.SelectNodes("ITEM");
                        arrNi = new NodeInfo[childItems.Count];
                        foreach (XmlNode xnLeaf in childItems) {
                            arrNi[ctn] = new NodeInfo();
                            arrNi[ctn].Category=category;
                            arrNi[ctn].ItemName=GetPropertyValue(xnLeaf,"ITEM_NAME");
                            arrNi[ctn].DisableDecrypt="false";
                            arrNi[ctn].IsEditable="false";
                            for(int i=0;i<xnLeaf.Attributes.Count;i++) {
                                if("DISABLE_DECRYPT".Equals(xnLeaf.Attributes.Item(i).Name.Trim().ToUpper())) {
                                    arrNi[ctn].DisableDecrypt= xnLeaf.Attributes.Item(i).Value;
                                }
                                if("ISEDITABLE".Equals(xnLeaf.Attributes.Item(i).Name.Trim().ToUpper())) {
                                    arrNi[ctn].IsEditable = xnLeaf.Attributes.Item(i).Value;
                                }
                            }
                            ctn++;
                        }
                    }
                }
            } catch (Exception ) {
                return null;
            }
            return arrNi;
        }

        /// <summary>
        /// Counts every ITEM element at any depth below the root; a null document or any exception
        /// gives 0.
        /// </summary>
        private int GetItemCount(XmlDocument xmlDoc) {
            int cnt=0;

            try {
                if(xmlDoc == null) {
                    return 0;
                }
                XmlNode systemNode = xmlDoc.DocumentElement;
                RecursionSearchItemCount(systemNode,ref cnt);
            } catch (Exception ) {
                return 0;
            }
            return cnt;
        }
        //アイテム数検索
        private void RecursionSearchItemCount(XmlNode xmlNode,ref int cnt) {
            // Each ITEM adds one, and every node with children is descended into, so root,
            // category, ITEM, nested ITEM counts 2.
            if(xmlNode.HasChildNodes) {
                XmlNodeList xnl = xmlNode.ChildNodes;
                foreach(XmlNode xn in xnl) {
                    if("ITEM".Equals(xn.Name.Trim().ToUpper())) {
                        cnt=cnt+1;
                    }
                    if(xn.HasChildNodes) {
                        RecursionSearchItemCount(xn,ref cnt);
                    }
                }
            }
        }

        private System.Collections.Hashtable GetAllUsers(XmlDocument xmlDoc) {
            // Maps each USER_NAME to its PASSWORD from the root's direct children; returns an
            // empty table when the root has no children and null only for a null document or an
            // exception.
            System.Collections.Hashtable htUser = null;
            string userName = null;
            string password = null;

            try {
                if(xmlDoc == null) return null;
                XmlNode root = xmlDoc.DocumentElement;
                htUser = new System.Collections.Hashtable();
                if(root.HasChildNodes) {
                    XmlNodeList userNodes = root.ChildNodes;
                    foreach(XmlNode node in userNodes) {
                        userName =GetPropertyValue(node,"USER_NAME");
                        password =GetPropertyValue(node,"PASSWORD");
                        // Children missing either attribute are skipped, and a repeated USER_NAME
                        // overwrites the earlier password because the indexer replaces existing
                        // keys.
                        if(userName!=null && password!=null)
                            htUser[userName]=password;
                    }
                }
                return htUser;
            } catch (Exception ) {
                return null;
            }
        }
        private XmlNode GetNode(XmlDocument xmlDoc, string user) {
            // Returns the first direct child of the root whose USER_NAME equals user exactly, or
            // null when none does; a null user throws and the catch returns null.
            XmlNode ret = null;
            try {
                if(xmlDoc == null) {
                    return null;
                }
                XmlNode root = xmlDoc.DocumentElement;
                if(root.HasChildNodes) {
                    XmlNodeList userNodes = root.ChildNodes;
                    foreach(XmlNode node in userNodes) {
                        if(user.Equals(GetPropertyValue(node,"USER_NAME"))) {
                            ret=node;
                            break;
                        }
                    }
                }
                return ret;
            } catch (Exception ) {
                return null;
            }
        }
        private XmlDocument MergeLocalXmlDocument(XmlDocument xmlDoc1,XmlDocument xmlDoc2) {
            // When either document is null the other is returned as is; otherwise xmlDoc1 is
            // changed in place and returned.
            if(xmlDoc1 == null)
                return xmlDoc2;
            if(xmlDoc2 == null)
                return xmlDoc1;

            XmlNode root1 = xmlDoc1.DocumentElement;
            XmlNode root2 = xmlDoc2.DocumentElement;
            XmlNodeList userNodeOlds = root1.ChildNodes;
            XmlNodeList userNodes = root2.ChildNodes;
            bool appendOrReplace;

            foreach(XmlNode node in userNodes) {
                appendOrReplace=false;
                // A deep ImportNode makes a copy owned by xmlDoc1 so it can be inserted there;
                // xmlDoc2 is left unchanged.
                XmlNode copiedNode=xmlDoc1.ImportNode(node,true);
                foreach(XmlNode node2 in userNodeOlds) {
                    // A child of root1 without USER_NAME makes Equals throw
                    // NullReferenceException, and with no catch in this method the exception
                    // reaches the caller.
                    if(GetPropertyValue(node2,"USER_NAME").Equals(
                        GetPropertyValue(copiedNode,"USER_NAME"))) {
                        // A user already present in xmlDoc1 is replaced whole by the incoming
                        // copy, so no fields of the old user node are kept.
                        root1.ReplaceChild(copiedNode,node2);
                        appendOrReplace=true;
                    }
                }
                if(!appendOrReplace) {
                    root1.AppendChild(copiedNode);
                }
            }
            // KansaStatus from root2 overwrites root1's when present; when absent, root1 keeps its
            // own value.
            string status = GetPropertyValue(root2,"KansaStatus");
            if(status != null) {
                // DocumentElement is always an element, so this cast holds.
                XmlElement xmlEle = (XmlElement)root1;
                xmlEle.SetAttribute("KansaStatus",status);
            }
            return xmlDoc1;
        }
        private XmlDocument MergeNetworkXmlDocument(XmlDocument xmlDoc1,XmlDocument xmlDoc2) {
            if(xmlDoc1 == null)
                return xmlDoc2;
            if(xmlDoc2 == null)
                return xmlDoc1;

            XmlNode root1 = xmlDoc1.DocumentElement;
            XmlNode root2 = xmlDoc2.DocumentElement;
            XmlNodeList userNodeOlds = root1.ChildNodes;
            XmlNodeList userNodes = root2.ChildNodes;
            bool appendOrReplace;

            foreach(XmlNode node in userNodes) {
                appendOrReplace=false;
                // Same per-user merge as MergeLocalXmlDocument; only the KansaStatus handling
                // below differs.
                XmlNode copiedNode=xmlDoc1.ImportNode(node,true);
                foreach(XmlNode node2 in userNodeOlds) {
                    if(GetPropertyValue(node2,"USER_NAME").Equals(
                        GetPropertyValue(copiedNode,"USER_NAME"))) {
                        root1.ReplaceChild(copiedNode,node2);
                        appendOrReplace=true;
                    }
                }
                if(!appendOrReplace) {
                    root1.AppendChild(copiedNode);
                }
            }
            // Here the second document's KansaStatus always wins: present means copied, absent
            // means removed from root1.
            string status = GetPropertyValue(root2,"KansaStatus");
            if(status != null) {
                XmlElement xmlEle = (XmlElement)root1;
                xmlEle.SetAttribute("KansaStatus",status);
            } else {
                XmlElement xmlEle = (XmlElement)root1;
                if(xmlEle.HasAttribute("KansaStatus")) {
                    xmlEle.RemoveAttribute("KansaStatus");
                }
            }
            return xmlDoc1;
        }
        private void RemoveInvisibleItem(ref XmlNode xmlNode) {
            XmlNode cNode=null;
            // Children are handled first, so nested items that are not visible are dealt with
            // before their own parent is removed or flattened. SelectNodes gives a list that does
            // not follow the tree, so children a removed item prepends do not shift the siblings
            // still to be visited.
            XmlNodeList list=xmlNode.SelectNodes("*");
            for(int i=list.Count-1; i>=0; i--){//20151110 xmlNodeの上点だけではだめ→逆順にすればOK。
                cNode=list.Item(i);
                RemoveInvisibleItem(ref cNode);
            }
            if("ITEM".Equals(xmlNode.Name.Trim().ToUpper())) {
                string value = GetPropertyValue(xmlNode,"VISIBLE");
                // A missing VISIBLE attribute or "true" in any case with surrounding spaces keeps
                // the item; any other value, such as "false" or "0", removes it.
                if(value==null || value.ToLower().Trim().Equals("true")) return;

                XmlNode parentNode = xmlNode.ParentNode;
                if(xmlNode.ChildNodes.Count > 0) {
                    // The clone is taken before removal so the child ITEM elements can still be
                    // reached after the original leaves the tree.
                    XmlNode tmpNode = xmlNode.CloneNode(true);
                    parentNode.RemoveChild(xmlNode);
                    XmlNode cloneNode=null;
                    // Walking the clone backward and prepending each child keeps their original
                    // order, so children X, Y end up as X, Y at the front of the parent rather
                    // than where the removed item stood.
                    for(int i=tmpNode.ChildNodes.Count-1; i>=0; i--) {
                        cloneNode=tmpNode.ChildNodes.Item(i);
                        // This name check is exact and case-sensitive, unlike the trimmed
                        // upper-case checks elsewhere; KEY_INFO and other non-ITEM children of the
                        // removed item are dropped.
                        if("ITEM".Equals(cloneNode.Name)) {
                            parentNode.PrependChild(cloneNode);
                        }
                    }
                } else {
                    parentNode.RemoveChild(xmlNode);
                }
            }
        }
        /// <summary>
        /// XmlNode'sattribute value
        /// </summary>
        private string GetPropertyValue(XmlNode xmlNode,string propertyName) {
            // Null means the node is null, has no attribute collection (such as text or comment
            // nodes), the name is blank, or no attribute matched, so null tells a missing
            // attribute apart from an empty one.
            if(xmlNode==null) return null;
            if(xmlNode.Attributes==null) return null;
            if(propertyName == null || propertyName.Trim().Equals(string.Empty)) return null;
            for(int i=0;i<xmlNode.Attributes.Count;i++) {
                // Names are trimmed and lowercased on both sides, so "Item_Name" matches
                // ITEM_NAME; the first matching attribute wins.
                if(propertyName.Trim().ToLower().Equals(xmlNode.Attributes.Item(i).Name.Trim().ToLower()) ) {
                    return xmlNode.Attributes.Item(i).Value;
                }
            }
            return null;
        }
        private byte[] ReadEmbededXmlFile() {
            byte[] retData = null;
            Stream strm = null;
            MemoryStream ms = null;
            System.Reflection.Assembly asm = null;
            string asmNamespace = null;
            //回答者のリソースからキー情報を取得してくる
            try {
                asm = System.Reflection.Assembly.GetExecutingAssembly();//マニフェストファイルを取得
                asmNamespace = System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType.Namespace;//このアセンブリのネームスペースを取得
                // The resource name is built from the namespace of this method's declaring type
                // followed by ".CryptionKey.xml"; if no such resource exists the stream is null
                // and the Read call throws NullReferenceException, which the IOException handler
                // does not catch.
                strm = asm.GetManifestResourceStream(asmNamespace + ".CryptionKey.xml");
                using(ms = new MemoryStream()) {
                    using(strm) {
                        byte[] buffer;
                        int readlen;
                        // Copies in 1024-byte chunks until Read returns 0; the last pass writes
                        // zero bytes.
                        do {
                            buffer = new byte[1024];
                            readlen = strm.Read(buffer, 0, 1024);
                            ms.Write(buffer, 0, readlen);
                        } while(readlen != 0);
                    }
                    retData=new byte[ms.Length];
                    // ToArray returns an array of exactly the bytes written.
                    retData=ms.ToArray();
                }
                return retData;
            } catch (IOException ) {
                return null;
            }
        }

        private byte[] ReadFile(string fileName) {
            FileStream fileStream = null;
            byte[] buffer = null;

            try {
                //指定したファイルが存在しないなら・・・
                if(!File.Exists(fileName)) {
                    // A missing file is reported in a message box with the file name and gives
                    // null instead of an exception.
                    CTMessageBox2 mes=new CTMessageBox2();
                    string mesStr=CTMessage.MESSAGE003+System.Environment.NewLine+"("+fileName+")";
                    mes.Show("Korkamuy Encryption",mesStr,1,"e");
                    return null;
                }
                //指定したパスのファイルを開く
                fileStream = new FileStream(fileName,FileMode.Open);
                //ファイルの長さ分の領域を用意する
                buffer = new byte[fileStream.Length];
                // The buffer is sized from the file length and filled with a single Read call.
                fileStream.Read(buffer,0,buffer.Length);
                fileStream.Close();
                return buffer;
            } catch(IOException e) {
                // IOException raised while opening or reading is passed on to the caller.
                throw e;
            }
        }
        private static void WriteFile(byte[] data, String fileName) {
            FileStream fileStream = null;
            try {
                // FileMode.Create creates the file or truncates an existing one, so afterwards it
                // holds exactly data.
                fileStream = new FileStream(fileName, FileMode.Create);
                fileStream.Write(data,0,data.Length);
            } catch (IOException e) {
                throw e;
            } finally {
                // Flush and Close run in finally, after a successful or failed Write; a stream that
                // could not be opened is null.
                if(fileStream != null) {
                    fileStream.Flush();
                    fileStream.Close();
                }
            }
        }

        // HKEY_CURRENT_USER\Software\CRYPTIONTOOL
        private static Microsoft.Win32.RegistryKey baseRegistryKey = Microsoft.Win32.Registry.CurrentUser;
        private static string subKey = "Software\\" + Constants.APPLICATION_NAME;

        public static string ReadRegisterKey(string KeyName) {
            // baseRegistryKey and subKey are static fields; the subkey is opened read-only here.
            Microsoft.Win32.RegistryKey baseReg = baseRegistryKey;
            Microsoft.Win32.RegistryKey key = baseReg.OpenSubKey(subKey);
            if(key == null)
                return null;

            try {
                // Value names are uppercased on both read and write; a missing value gives null,
                // and a value that is not a string throws InvalidCastException, which is caught
                // and returned as null.
                return (String)key.GetValue(KeyName.ToUpper());
            } catch (Exception ) {
                return null;
            } finally {
                key.Close();
            }
        }

        public byte[] ReadRegisterKeyBytes(string KeyName) {
            Microsoft.Win32.RegistryKey baseReg = baseRegistryKey;
            Microsoft.Win32.RegistryKey key = baseReg.OpenSubKey(subKey);
            if(key == null)
                return null;

            try {
                // Same lookup for binary values; a value stored as anything other than a byte
                // array gives null through the catch.
                return (byte[])key.GetValue(KeyName.ToUpper());
            } catch (Exception ) {
                return null;
            } finally {
                key.Close();
            }
        }

        public static bool WriteRegisterKey(string KeyName,object Value) {
            try {
                Microsoft.Win32.RegistryKey baseReg = baseRegistryKey;
                // Opened writable, and created when missing, so the first write also creates
                // subKey.
                Microsoft.Win32.RegistryKey key = baseReg.OpenSubKey(subKey,true);
                if(key == null)
                    key = baseReg.CreateSubKey(subKey);

                // Value is stored with the registry type that SetValue picks from its runtime
                // type, so byte arrays become binary values that ReadRegisterKeyBytes can read back.
                key.SetValue(KeyName.ToUpper(),Value);
                key.Close();
                baseReg.Close();
                return true;
            } catch (Exception ) {
                // Any failure, such as lack of write permission, gives false instead of an
                // exception.
                return false;
            }
        }

        public static bool DeleteRegisterKey(string KeyName) {
            try {
                Microsoft.Win32.RegistryKey baseReg = baseRegistryKey;
                Microsoft.Win32.RegistryKey key = baseReg.OpenSubKey(subKey, true);
                // A missing subkey counts as success, since there is nothing to delete.
                if(key == null)
                    return true;

                // DeleteValue throws ArgumentException when the value does not exist, so deleting
                // a missing value returns false, unlike a missing subkey.
                key.DeleteValue(KeyName);
                return true;
            } catch(Exception ) {
                return false;
            }
        }

    }
}
