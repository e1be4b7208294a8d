/*
 * Builds and reads two kinds of protocol frames as strings, and runs the client side of the
 * password handshakes. OWNxml frames are namespaced: ACTMakeTemplateXOpen makes a header with an
 * empty Cmd, and SetCommand fills Cmd through the ACTCustomizeXopenMessage overloads or the
 * welcome replies. OWNMsg frames have no namespace: MakeOWNMsg writes them, while
 * GetMessageTypeFast_V3 and SyntaxValidationMessage_V3 read them. The randoms returned by the
 * reply builders must be kept by the caller and passed to the matching digest check. Every public
 * method reports failure as false and never throws.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using OWN.Common;

namespace OWN.Dratarel
{
    /// <summary>
    /// Builds and parses the frames of the local protocol.
    /// OWNxml frames (welcome and V2 flows): an XML declaration, then
    /// &lt;OWNxml&gt;&lt;Hdr SID PID Priority Hop Marker&gt;&lt;DST .../&gt;&lt;SRC .../&gt;&lt;/Hdr&gt;&lt;Cmd&gt;message&lt;/Cmd&gt;&lt;/OWNxml&gt;,
    /// where DST and SRC carry IP, SktType, SktID, FCode, UCode and Domain.
    /// OWNMsg frames (V3), as 014 builds its command bodies:
    /// &lt;OWNMsg Profile Version&gt;&lt;Payload&gt;&lt;Service TYPE/&gt;&lt;SeqID ID=SID Progress=PID Marker IsLast/&gt;
    /// &lt;Address WHO WHERE/&gt;&lt;ActionID/&gt;&lt;ParamList&gt;&lt;Params attr="value"/&gt;...&lt;/ParamList&gt;&lt;/Payload&gt;&lt;/OWNMsg&gt;.
    /// Each Params element is read as one group "Param_N" of its attributes and child elements.
    /// The randoms and digests of the handshakes are decimal-text strings (cSHASupport); the hash
    /// follows from the length of the server's random (20 bytes SHA1, 32 bytes SHA256).
    /// </summary>
    public static class cXMLXopen
    {
        /// <summary>
        /// Namespace applied to every OWNxml element; OWNMsg elements are built and read without
        /// it, and attributes are unqualified in both formats.
        /// </summary>
        private static readonly XNamespace ns = cCommon.ns1;

        /// <summary>
        /// ActionID text of the disconnect message, used only as a key in lcMessageTypes_V3.
        /// </summary>
        private const string lccDisconnectMsg = "DisconnectMsg";

        /// <summary>
        /// Element names of the Cmd children; used by key when building and searched by value when
        /// parsing.
        /// </summary>
        private static readonly Dictionary<cCommon.enXopenMessageType, string> lcMessageNames = new Dictionary<cCommon.enXopenMessageType, string>
        {
            { cCommon.enXopenMessageType.xWelComeMessage, cCommon.constWMsg },
            { cCommon.enXopenMessageType.xReplyWelComeMessage, cCommon.constRWMsg },
            { cCommon.enXopenMessageType.xConfirmWelcomeMessage, cCommon.constCWMsg },
            { cCommon.enXopenMessageType.xACK, cCommon.constACK },
            { cCommon.enXopenMessageType.xNack, cCommon.constNack }
        };

        /// <summary>
        /// Maps ActionID text to V3 message types; the dictionary's default comparer makes the
        /// match exact and case-sensitive, and unlisted ActionIDs fall back on the Service TYPE.
        /// </summary>
        private static readonly Dictionary<string, cCommon.enXopenMessageType_V3> lcMessageTypes_V3 = new Dictionary<string, cCommon.enXopenMessageType_V3>
        {
            { cCommon.constX_V3_AckMsg, cCommon.enXopenMessageType_V3.AckMsg },
            { cCommon.constX_V3_NackMsg, cCommon.enXopenMessageType_V3.NackMsg },
            { cCommon.constX_V3_OWNSetProtocol, cCommon.enXopenMessageType_V3.OWNSetProtocol },
            { cCommon.constX_V3_RandomStringHMAC, cCommon.enXopenMessageType_V3.RandomStringHMAC },
            { cCommon.constX_V3_ClientHandshakeHMAC, cCommon.enXopenMessageType_V3.ClientHandshakeHMAC },
            { cCommon.constX_V3_ServerHandshakeHMAC, cCommon.enXopenMessageType_V3.ServerHandshakeHMAC },
            { lccDisconnectMsg, cCommon.enXopenMessageType_V3.DisconnectMsg }
        };

        #region OWNxml

        /// <summary>
        /// Null strings become empty attributes; Marker defaults to -1 and both Domains default to
        /// empty. On any exception XMLOut is left untouched and false is returned.
        /// </summary>
        public static bool ACTMakeTemplateXOpen(ref string XMLOut, string SID, int PID, string DST_IP, int DST_SktType, int DST_SktID, string DST_FCode, string DST_UCode, string SRC_IP, int SRC_SktType, int SRC_SktID, string SRC_FCode, string SRC_UCode, int Priority, int Hop, string SRC_Domain = "", string DST_Domain = "", int Marker = -1)
        {
            try
            {
                XElement hdr = new XElement(ns + "Hdr",
                    new XAttribute("SID", SID ?? ""), new XAttribute("PID", PID), new XAttribute("Priority", Priority), new XAttribute("Hop", Hop), new XAttribute("Marker", Marker),
                    MakeEndPoint("DST", DST_IP, DST_SktType, DST_SktID, DST_FCode, DST_UCode, DST_Domain),
                    MakeEndPoint("SRC", SRC_IP, SRC_SktType, SRC_SktID, SRC_FCode, SRC_UCode, SRC_Domain));

                // Declares the xsi prefix on the root and leaves Cmd empty, ready for SetCommand.
                XElement root = new XElement(ns + "OWNxml", new XAttribute(XNamespace.Xmlns + "xsi", cCommon.xsi), hdr, new XElement(ns + "Cmd"));
                XMLOut = ToOWNxml(root);
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Puts the message of the given type (empty) into the template's Cmd.
        /// </summary>
        public static bool ACTCustomizeXopenMessage(string XMLIn, ref string XMLOut, cCommon.enXopenMessageType TypeMessage)
        {
            try
            {
                string name;
                // Enum values without a name in the table give false and leave XMLOut unchanged.
                if (!lcMessageNames.TryGetValue(TypeMessage, out name))
                {
                    return false;
                }
                return SetCommand(XMLIn, ref XMLOut, new XElement(ns + name));
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Puts the given command (an XML element, e.g. an OWNMsg body) into the template's Cmd.
        /// </summary>
        public static bool ACTCustomizeXopenMessage(string XMLIn, ref string XMLOut, string XmlCommand)
        {
            try
            {
                // XmlCommand must be one well-formed element, otherwise parsing throws and false
                // is returned; the element keeps its own namespace, so an OWNMsg body stays
                // un-namespaced inside Cmd.
                return SetCommand(XMLIn, ref XMLOut, XElement.Parse(XmlCommand));
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Outputs are assigned one after another, so a failure partway (for example a missing or
        /// non-integer PID) returns false with the earlier refs already overwritten.
        /// </summary>
        public static bool GetMessageTypeFast(string XMLIn, ref cCommon.enXopenMessageType MessageType, ref string XopenCommandName, ref string SIDout, ref int PIDout, ref string FCodeDST, ref string UCodeDST, ref int SktIDDST, ref string FCodeSRC, ref string UCodeSRC, ref int SktIDSRC, ref string IPAddressDST, ref string IPAddressSRC, ref int Priority, ref int Hop, ref int SktTypeSRC, ref int SktTypeDST, ref string PAYLOAD)
        {
            try
            {
                XElement root = XDocument.Parse(XMLIn).Root;
                XElement hdr = root.Element(ns + "Hdr");
                XElement dst = hdr.Element(ns + "DST");
                XElement src = hdr.Element(ns + "SRC");
                // Only the first child element of Cmd is used; an empty Cmd gives null, which
                // later becomes an empty name and payload.
                XElement command = root.Element(ns + "Cmd").Elements().FirstOrDefault();

                SIDout = (string)hdr.Attribute("SID");
                PIDout = (int)hdr.Attribute("PID");
                Priority = (int)hdr.Attribute("Priority");
                Hop = (int)hdr.Attribute("Hop");
                IPAddressDST = (string)dst.Attribute("IP");
                SktTypeDST = (int)dst.Attribute("SktType");
                SktIDDST = (int)dst.Attribute("SktID");
                FCodeDST = (string)dst.Attribute("FCode");
                UCodeDST = (string)dst.Attribute("UCode");
                IPAddressSRC = (string)src.Attribute("IP");
                SktTypeSRC = (int)src.Attribute("SktType");
                SktIDSRC = (int)src.Attribute("SktID");
                FCodeSRC = (string)src.Attribute("FCode");
                UCodeSRC = (string)src.Attribute("UCode");

                string name = command == null ? "" : command.Name.LocalName;
                XopenCommandName = name;
                // Reverse lookup by element name. A name not in the table, such as an OWNMsg body
                // or an empty Cmd, yields the enum's default value, so XopenCommandName is what
                // tells these cases apart.
                MessageType = lcMessageNames.Where(m => m.Value == name).Select(m => m.Key).FirstOrDefault();
                // The whole command element as one-line XML, including its own tag, or empty when
                // Cmd has no child.
                PAYLOAD = command == null ? "" : command.ToString(SaveOptions.DisableFormatting);
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Answers the welcome of the old flow: the nonce in PwdOp is worked with the password by
        /// cCrypt and sent back in PwdRes.
        /// </summary>
        public static bool MakeReplyWelcomeMessage(string XMLIn, ref string XMLOut, string PwdOpen, string FCode, string UCode, string ProcessName, string ProcessVersion, string ProcessProjectName, string ProcessOS, string ObjectModel)
        {
            try
            {
                XElement welcome = GetCommand(XMLIn, cCommon.constWMsg);
                // A welcome without PwdOp throws NullReferenceException here, which is caught and
                // reported as false.
                string pwdRes = new cCrypt().BuildCrypt(welcome.Element(ns + cCommon.constPwdOp).Value, PwdOpen);

                return MakeReplyWelcome(XMLIn, ref XMLOut, FCode, UCode, ProcessName, ProcessVersion, ProcessProjectName, ProcessOS, ObjectModel,
                    new XElement(ns + cCommon.constPwdRes, pwdRes));
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Answers the V2 welcome: takes the server's random Ra, makes the client's random Rb and
        /// digest with cSHASupport and returns both randoms and the hash used (AuthMode).
        /// </summary>
        public static bool MakeReplyWelcomeMessageHMAC_V2(string XMLIn, ref string XMLOut, string PwdOpen, string FCode, string UCode, ref string Ra, ref string Rb, ref int AuthMode, string ProcessName, string ProcessVersion, string ProcessProjectName, string ProcessOS, string ObjectModel)
        {
            try
            {
                XElement welcome = GetCommand(XMLIn, cCommon.constWMsg);
                string ra = welcome.Element(ns + cCommon.constRandom).Value;
                string rb = "";
                string digest = "";
                // The hash is fixed by the length of the server's random, and the same value is
                // returned later as AuthMode.
                cSHASupport.SupportedShaAlg alg = GetShaAlg(ra);

                // MakeSHA fills rb and digest from the algorithm, the password, two cSHASupport
                // constants and ra; on false nothing is sent.
                if (!new cSHASupport().MakeSHA(alg, PwdOpen, cSHASupport.lccA_Str, cSHASupport.lccB_Str, ra, ref rb, ref digest))
                {
                    return false;
                }

                if (!MakeReplyWelcome(XMLIn, ref XMLOut, FCode, UCode, ProcessName, ProcessVersion, ProcessProjectName, ProcessOS, ObjectModel,
                    new XElement(ns + cCommon.constRandom, rb), new XElement(ns + cCommon.constDigest, digest)))
                {
                    return false;
                }

                // The outputs are written only after hashing and building both succeed, so a
                // failure leaves the caller's earlier Ra, Rb and AuthMode in place for
                // GetDigestHMAC.
                Ra = ra;
                Rb = rb;
                AuthMode = (int)alg;
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Checks the digest of the V2 server challenge (CWMsg) against the password and randoms.
        /// </summary>
        public static bool GetDigestHMAC(string XMLIn, string PwdOpen, string Ra, string Rb, int AuthMode)
        {
            try
            {
                // Reads Digest from the CWMsg command; AuthMode is the integer returned by
                // MakeReplyWelcomeMessageHMAC_V2 and is cast back to the algorithm.
                string digest = GetCommand(XMLIn, cCommon.constCWMsg).Element(ns + cCommon.constDigest).Value;
                return new cSHASupport().EvalueteSHA((cSHASupport.SupportedShaAlg)AuthMode, PwdOpen, Ra, Rb, digest);
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Even the V2 negotiation is an OWNMsg frame, with Profile "V2", service SET, the
        /// OWNSetProtocol ActionID and an empty ParamList.
        /// </summary>
        public static bool MakeNegotiateMessage_V2(ref string XMLOut, string SID, int PID)
        {
            return MakeOWNMsg("V2", "SET", SID, PID, cCommon.constX_V3_OWNSetProtocol, null, ref XMLOut);
        }

        #endregion

        #region OWNMsg (V3)

        public static bool MakeNegotiateMessage_V3(ref string XMLOut, string SID, int PID)
        {
            return MakeOWNMsg("V3", "SET", SID, PID, cCommon.constX_V3_OWNSetProtocol, null, ref XMLOut);
        }

        /// <summary>
        /// A GET request for the ServerMAC action, with no parameters.
        /// </summary>
        public static bool MakeReqMACMessage_V3(ref string XMLOut, string SID, int PID)
        {
            return MakeOWNMsg("V3", "GET", SID, PID, cCommon.constX_V3_ServerMAC, null, ref XMLOut);
        }

        /// <summary>
        /// Params holds one group per Params element ("Param_0", ...), each a dictionary of
        /// attribute names and values.
        /// </summary>
        public static bool MakeMessage_V3(string ServiceType, string SID, int PID, string ActionID, Dictionary<string, object> Params, ref string XMLOut)
        {
            // Each value of Params must be a Dictionary<string, object>, otherwise the cast in
            // MakeOWNMsg throws and false is returned; its values are written with ToString, and
            // null values are written as empty text.
            return MakeOWNMsg("V3", ServiceType, SID, PID, ActionID, Params, ref XMLOut);
        }

        /// <summary>
        /// The architectural messages are told by their ActionID; any other frame of Service TYPE
        /// EVT is an Evnt, the rest (data and requests) are Unknown.
        /// </summary>
        public static bool GetMessageTypeFast_V3(string XMLIn, ref cCommon.enXopenMessageType_V3 MessageType, ref string ActionID, ref string ServiceType, ref string SIDout, ref int PIDout, ref string AddressOut, ref Dictionary<string, object> ParamListOut)
        {
            try
            {
                // Element lookups use no namespace; a frame without Payload throws and returns
                // false. The root name is not checked here.
                XElement payload = XElement.Parse(XMLIn).Element("Payload");
                XElement seqID = payload.Element("SeqID");
                Dictionary<string, object> paramList = new Dictionary<string, object>();
                int index = 0;

                // Params are numbered in document order from zero, so two Params give Param_0 and
                // Param_1; a missing ParamList gives an empty result.
                foreach (XElement param in payload.Element("ParamList")?.Elements("Params") ?? Enumerable.Empty<XElement>())
                {
                    Dictionary<string, object> group = new Dictionary<string, object>();
                    foreach (XAttribute attribute in param.Attributes())
                    {
                        group[attribute.Name.LocalName] = attribute.Value;
                    }
                    foreach (XElement element in param.Elements())
                    {
                        // Child elements are read after attributes, so a child with the same name
                        // as an attribute overwrites its value; Value joins all text inside the
                        // child.
                        group[element.Name.LocalName] = element.Value;
                    }
                    paramList.Add("Param_" + index++, group);
                }

                ActionID = (string)payload.Element("ActionID") ?? "";
                ServiceType = (string)payload.Element("Service")?.Attribute("TYPE") ?? "";
                SIDout = (string)seqID?.Attribute("ID") ?? "";
                // A missing Progress gives -1, while a non-integer Progress throws and the whole
                // call returns false.
                PIDout = (int?)seqID?.Attribute("Progress") ?? -1;
                // Only WHO is read; WHERE is not returned.
                AddressOut = (string)payload.Element("Address")?.Attribute("WHO") ?? "";
                ParamListOut = paramList;

                cCommon.enXopenMessageType_V3 type;
                // The ActionID wins over the service type: an AckMsg ActionID sent with TYPE EVT
                // is still reported as AckMsg.
                if (lcMessageTypes_V3.TryGetValue(ActionID, out type))
                {
                    MessageType = type;
                }
                else
                {
                    MessageType = ServiceType == "EVT" ? cCommon.enXopenMessageType_V3.Evnt : cCommon.enXopenMessageType_V3.Unknown;
                }
                return true;
            }
            catch
            {
                return false;
            }
        }

        public static bool SyntaxValidationMessage_V3(string XML)
        {
            try
            {
                XElement root = XElement.Parse(XML);
                XElement payload = root.Element("Payload");
                // Comparing with the string "OWNMsg" means a namespaced root fails. Only the
                // presence of these elements is checked, not their content.
                return root.Name == "OWNMsg" && payload != null && payload.Element("Service") != null && payload.Element("SeqID") != null && payload.Element("ActionID") != null;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Answers the server's RandomStringHMAC (its random Ra in "Random") with the client's
        /// random Rb and digest, on the next PID of the server's session.
        /// </summary>
        public static bool MakeClientHandshakeHMAC_V3(string XMLIn, string SID, int PID, string PwdOpen, Dictionary<string, object> ParamList, ref string Ra, ref string Rb, ref string XMLOut)
        {
            try
            {
                // FindParam returns the value from the first group holding a "Random" key, or null
                // when no group has one.
                string ra = FindParam(ParamList, cCommon.constRandom);
                string rb = "";
                string digest = "";

                // A missing random gives false before any hashing, and GetShaAlg would throw on a
                // null value.
                if (ra == null || !new cSHASupport().MakeSHA(GetShaAlg(ra), PwdOpen, cSHASupport.lccA_Str, cSHASupport.lccB_Str, ra, ref rb, ref digest))
                {
                    return false;
                }

                Dictionary<string, object> param = new Dictionary<string, object> { { cCommon.constRandom, rb }, { cCommon.constDigest, digest } };
                // Sends one group, Param_0, with Random and Digest attributes, as RSP on the next
                // progress number: a server frame with PID 5 is answered with Progress 6.
                if (!MakeMessage_V3("RSP", SID, PID + 1, cCommon.constX_V3_ClientHandshakeHMAC, new Dictionary<string, object> { { "Param_0", param } }, ref XMLOut))
                {
                    return false;
                }

                Ra = ra;
                Rb = rb;
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Checks the digest of the server's ServerHandshakeHMAC against the password and randoms.
        /// </summary>
        public static bool ManageServerHandshakeHMAC_V3(Dictionary<string, object> ParamList, string PwdOpen, string Ra, string Rb)
        {
            try
            {
                string digest = FindParam(ParamList, cCommon.constDigest);
                // The algorithm is worked out again from Ra's length, the same rule as in
                // MakeClientHandshakeHMAC_V3, so no AuthMode has to be kept between the two V3
                // steps.
                return digest != null && new cSHASupport().EvalueteSHA(GetShaAlg(Ra), PwdOpen, Ra, Rb, digest);
            }
            catch
            {
                return false;
            }
        }

        #endregion

        #region Private METHODS

        private static XElement MakeEndPoint(string name, string IP, int SktType, int SktID, string FCode, string UCode, string Domain)
        {
            // Domain is always written, as empty when not given.
            return new XElement(ns + name, new XAttribute("IP", IP ?? ""), new XAttribute("SktType", SktType), new XAttribute("SktID", SktID),
                new XAttribute("FCode", FCode ?? ""), new XAttribute("UCode", UCode ?? ""), new XAttribute("Domain", Domain ?? ""));
        }

        private static string ToOWNxml(XElement root)
        {
            // The receiver cuts OWNxml frames from "<?" to "</OWNxml>", so the declaration is needed.
            return "<?xml version=\"1.0\" encoding=\"utf-8\"?>" + root.ToString(SaveOptions.DisableFormatting);
        }

        private static bool SetCommand(string XMLIn, ref string XMLOut, XElement command)
        {
            // XDocument.Parse drops the input's declaration, and ToOWNxml adds it back. A template
            // without Cmd throws NullReferenceException, which the public callers catch.
            XElement root = XDocument.Parse(XMLIn).Root;
            root.Element(ns + "Cmd").ReplaceNodes(command);
            XMLOut = ToOWNxml(root);
            return true;
        }

        private static XElement GetCommand(string XMLIn, string name)
        {
            // Returns null when Cmd has no child of that name; the callers' next Element call then
            // throws and they return false.
            return XDocument.Parse(XMLIn).Root.Element(ns + "Cmd").Element(ns + name);
        }

        /// <summary>
        /// The reply goes back on the welcome's session (next PID) to its sender, from FCode/UCode.
        /// </summary>
        private static bool MakeReplyWelcome(string XMLIn, ref string XMLOut, string FCode, string UCode, string ProcessName, string ProcessVersion, string ProcessProjectName, string ProcessOS, string ObjectModel, params XElement[] content)
        {
            // Has no try block of its own: parse or cast errors go up to the calling method's
            // catch.
            XElement hdr = XDocument.Parse(XMLIn).Root.Element(ns + "Hdr");
            XElement dst = hdr.Element(ns + "DST");
            XElement src = hdr.Element(ns + "SRC");
            string template = "";

            // SRC and DST are swapped: the welcome's sender becomes the destination, and its
            // destination becomes the source, but with the caller's FCode and UCode. SID, Priority
            // and Hop are copied, and PID goes up by one (welcome PID 3 gives reply PID 4). Marker
            // and Domains take their defaults.
            if (!ACTMakeTemplateXOpen(ref template, (string)hdr.Attribute("SID"), (int)hdr.Attribute("PID") + 1,
                (string)src.Attribute("IP"), (int)src.Attribute("SktType"), (int)src.Attribute("SktID"), (string)src.Attribute("FCode"), (string)src.Attribute("UCode"),
                (string)dst.Attribute("IP"), (int)dst.Attribute("SktType"), (int)dst.Attribute("SktID"), FCode, UCode,
                (int)hdr.Attribute("Priority"), (int)hdr.Attribute("Hop")))
            {
                return false;
            }

            XElement process = new XElement(ns + "Process", new XAttribute("Name", ProcessName ?? ""), new XAttribute("Version", ProcessVersion ?? ""),
                new XAttribute("ProjectName", ProcessProjectName ?? ""), new XAttribute("OS", ProcessOS ?? ""), new XAttribute("ObjectModel", ObjectModel ?? ""));

            // The content elements (PwdRes, or Random and Digest) come before Process inside the
            // RWMsg element.
            return SetCommand(template, ref XMLOut, new XElement(ns + cCommon.constRWMsg, new XAttribute("Descr", cCommon.constRWMsgDescri), content, process));
        }

        private static bool MakeOWNMsg(string Profile, string ServiceType, string SID, int PID, string ActionID, Dictionary<string, object> Params, ref string XMLOut)
        {
            try
            {
                XElement paramList = new XElement("ParamList");
                // A null Params still produces an empty ParamList element.
                foreach (KeyValuePair<string, object> group in Params ?? new Dictionary<string, object>())
                {
                    // The group keys such as Param_0 are not written; each group becomes one
                    // Params element whose attributes are its entries. Keys that are not valid XML
                    // names throw, and the call returns false.
                    paramList.Add(new XElement("Params", ((Dictionary<string, object>)group.Value).Select(p => new XAttribute(p.Key, p.Value?.ToString() ?? ""))));
                }

                // Version, Marker and IsLast are fixed and Address is always empty, so these
                // builders cannot send a WHO or WHERE.
                XElement message = new XElement("OWNMsg", new XAttribute("Profile", Profile), new XAttribute("Version", "Official"),
                    new XElement("Payload",
                        new XElement("Service", new XAttribute("TYPE", ServiceType)),
                        new XElement("SeqID", new XAttribute("ID", SID ?? ""), new XAttribute("Progress", PID), new XAttribute("Marker", "0"), new XAttribute("IsLast", "TRUE")),
                        new XElement("Address", new XAttribute("WHO", ""), new XAttribute("WHERE", "")),
                        new XElement("ActionID", ActionID),
                        paramList));

                // No XML declaration is added here, unlike ToOWNxml, so the output can be inserted
                // into Cmd as one element.
                XMLOut = message.ToString(SaveOptions.DisableFormatting);
                return true;
            }
            catch
            {
                return false;
            }
        }

        private static string FindParam(Dictionary<string, object> ParamList, string key)
        {
            foreach (KeyValuePair<string, object> group in ParamList ?? new Dictionary<string, object>())
            {
                // Groups that are not dictionaries are skipped; a key whose value is null returns
                // null, just as a missing key does.
                Dictionary<string, object> values = group.Value as Dictionary<string, object>;
                if (values != null && values.ContainsKey(key))
                {
                    return values[key]?.ToString();
                }
            }
            return null;
        }

        /// <summary>
        /// Randoms are decimal text, four characters per byte: the server's 20-byte random means
        /// SHA1, any other SHA256.
        /// </summary>
        private static cSHASupport.SupportedShaAlg GetShaAlg(string Ra)
        {
            // Tracing the rule: a random of 80 characters gives SHA1, and one of 128 characters,
            // or any other length, gives SHA256.
            return Ra.Length == 20 * 4 ? cSHASupport.SupportedShaAlg.SHA1 : cSHASupport.SupportedShaAlg.SHA256;
        }

        #endregion
    }
}
