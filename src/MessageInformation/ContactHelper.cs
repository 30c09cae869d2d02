/*
 * Reads a vCard text file into contact view models and turns those models into nested dictionaries
 * of records for export. Read splits the file into BEGIN/END blocks and passes every line of a
 * block to ParseVcardLine. That method cuts the line into name, parameters and value, then either
 * fills the matching model property or appends an entry to one of the model's detail lists, with a
 * Get...Type helper choosing each entry's type label. BuildTopDic then walks the models, gives
 * each contact a numeric key, and builds one section per kind of detail through the Add...Info and
 * AddSingle...Info pairs. Those builders share the instance fields numberIndex and singlePerIndex,
 * so builds on one instance must run one at a time.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using PhoneBrowseUI.ViewModel.MessageControlVM;
using System.Threading;

namespace PhoneBrowseUI.MessageInformation
{
 /// <summary>
 /// One instance is tied to one file path, and it carries two counters across calls, so the keys it
 /// hands out depend on everything it has built before.
 /// </summary>
 public  class  ContactHelper
    {
     /// <summary>
     /// Read compares each trimmed, upper-cased line with these two strings for exact equality, so
     /// a delimiter line with any extra text on it does not open or close a block.
     /// </summary>
     private const string VCARD_START = "BEGIN:VCARD";
     private const string VCAR_END = "END:VCARD";

     /// <summary>
     /// ParseCuttedLine compares these names with the upper-cased part of a line before its first
     /// ';' or ':'. A name with any prefix in front, such as 'item1.TEL', equals none of them, and
     /// that line is ignored.
     /// </summary>
     private const string DOMAIN_FN="FN";
     private const string DOMAIN_N = "N";
     private const string DOMAIN_BDAY = "BDAY";
     private const string DOMAIN_NOTE = "NOTE";
     private const string DOMAIN_ORG = "ORG";
     private const string DOMAIN_TITLE = "TITLE";
     private const string DOMAIN_TEL = "TEL";
     private const string DOMAIN_EMAIL = "EMAIL";
     private const string DOMAIN_URL = "URL";
     private const string DOMAIN_ADR = "ADR";
     private const string DOMAIN_RELATION = "X-RELATION";
     private const string DOMAIN_IM = "X-IM";
     private const string DOMAIN_DATE = "X-DATE";

     /// <summary>
     /// Only stores the path. The file is not opened until Read is called, and each call to Read
     /// reads it again from scratch.
     /// </summary>
     public ContactHelper(string filepath)
     {
         filename = filepath;
     }
     private string filename;
     /// <summary>
     /// Running key for child records within the section currently being built. Each Add...Info
     /// resets it to 0, and each AddSingle...Info uses it and then increments it, so a section's
     /// keys are "0", "1", ... in the order its entries were accepted.
     /// </summary>
     private int numberIndex;
     /// <summary>
     /// Key of the contact currently being built. BuildTopDic increments it before building each
     /// contact, so with this starting value the first contact is keyed "62". It is never reset, so
     /// a second BuildTopDic call on the same instance continues numbering where the first one
     /// stopped.
     /// </summary>
     private int singlePerIndex=61;

     /// <summary>
     /// Returns one model per complete BEGIN/END block. It returns null when the file cannot be
     /// read, is empty, or holds no complete block. Any exception thrown while reading the file is
     /// caught and treated the same as having no data.
     /// </summary>
     public List<ContactDetailViewModel> Read()
     {
         List<ContactDetailViewModel> list1 = new List<ContactDetailViewModel>();
         string[] array1 = null;
         try
         {
             array1 = File.ReadAllLines(filename);
         }
         catch (Exception)
         {
             // The read failure goes no further than here: array1 stays null, and the check below
             // makes Read return null.
             GC.Collect();
         }
         if (array1 != null && array1.Count() > 0)
         {
             // Maps the line index of each BEGIN to the index of its closing END. The sentinels -2
             // and -1 mean no block is open. A second BEGIN before an END replaces the open start,
             // and an END with no open BEGIN is ignored. For example, BEGIN at 0, BEGIN at 2 and
             // END at 5 record only 2→5, and a last BEGIN with no END is dropped.
             Dictionary<int, int> dic1 = new Dictionary<int, int>();
             int startindex = -2;
             int endindex = -1;
             for (int i = 0; i < array1.Count(); i++)
             {
                 if (array1[i].Trim().ToUpper() == VCARD_START)
                 {
                     startindex = i;

                 }
                 else if (array1[i].Trim().ToUpper() == VCAR_END)
                 {
                     endindex = i;
                     if (startindex >= 0 && endindex > startindex)
                     {
                         dic1[startindex] = endindex;
                         // Both sentinels are reset only once a block is recorded. Until the next
                         // BEGIN, startindex stays below zero, so a stray END is skipped.
                         startindex = -2;
                         endindex = -1;
                     }
                 }
             }
             if (dic1.Count > 0)
             {
                 foreach (var pair1 in dic1)
                 {
                     // Each block gets a fresh model, so nothing carries over between contacts. A
                     // block whose lines all fail to parse still yields an empty model in the
                     // list.
                     ContactDetailViewModel singlesomeone = new ContactDetailViewModel();

                     // The range includes the BEGIN and END lines themselves. They cut into the
                     // names 'BEGIN' and 'END', which match no property, so the model is
                     // untouched. Within a block, single-valued properties such as FN keep the
                     // last line's value, while multi-valued ones such as TEL append entries in
                     // line order. Each physical line is parsed on its own.
                     for (var j = pair1.Key; j <= pair1.Value; j++)
                     {

                         ParseVcardLine(array1[j], singlesomeone);

                     }
                     list1.Add(singlesomeone);
                 }


                 return list1;

                 
             }
             else
             {
                 // A file with lines but no complete block gives null rather than an empty list,
                 // the same as an unreadable or empty file.
                 return null;
             }



         }
         else
         {
             return null;
         }
     }

     /// <summary>
     /// Being public, this method can apply one raw line to any model, not only during Read. A line
     /// that CutLine rejects reaches ParseCuttedLine as null and changes nothing.
     /// </summary>
     public void ParseVcardLine(string str,ContactDetailViewModel model)
     {
         string[]cutarray= CutLine(str);

         ParseCuttedLine(cutarray, model);
     }

     /// <summary>
     /// Expects CutLine's triple of name, parameter text and value. Anything else, or an empty name
     /// or value, is ignored. The name is compared upper-cased, so 'tel' and 'TEL' match the same
     /// branch. The value is stored as written, with no unescaping of backslash sequences and no
     /// joining of continuation lines.
     /// </summary>
     private void ParseCuttedLine(string[] array, ContactDetailViewModel model)
     {
         if (array != null && array.Count() == 3 && !string.IsNullOrEmpty( array[0])&&!string.IsNullOrEmpty( array[2]))
         {
             // If a block has several FN lines, the last one wins.
             if (array[0].ToUpper()==DOMAIN_FN)
             {
                 model.FullName = array[2];
         
             }
             else if (array[0].ToUpper() ==DOMAIN_N )
             {
                 // The first three ';' components go to LastName, FirstName and MiddleName in that
                 // order, as vCard gives family name first. Empty components leave the existing
                 // property unchanged. For example, "A;B;;" sets LastName "A" and FirstName "B".
                 var ns = ParseValue(array[2]);
                 if (ns != null && ns.Count() > 0)
                 {
                     if (!string.IsNullOrEmpty(ns[0]))
                     {
                         model.LastName = ns[0];
                     }
                     if (ns.Count() > 1 && !string.IsNullOrEmpty(ns[1]))
                     {
                         model.FirstName = ns[1];
                     }
                     if (ns.Count() > 2 && !string.IsNullOrEmpty(ns[2]))
                     {
                         model.MiddleName = ns[2];

                     }
                 }

             }
             else if (array[0].ToUpper() == DOMAIN_NOTE)
             {
                 model.Notes = array[2];
             }
             else if (array[0].ToUpper() ==DOMAIN_BDAY )
             {
                 // An eight-character value is read as yyyyMMdd, so '19800115' gives 15 January
                 // 1980. Values of any other length go to Convert.ToDateTime under the current
                 // culture, so '1980-01-15' also works there. A value that fails either way leaves
                 // any earlier Birthdate in place instead of clearing it.
                 DateTime? birth=null;
                 try
                 {
                     if (array[2].Count() == 8)
                     {
                         birth = DateTime.ParseExact(array[2], "yyyyMMdd", Thread.CurrentThread.CurrentCulture);
                     }
                     else
                     {
                         birth = Convert.ToDateTime(array[2]);
                     }
                 }
                 catch
                 {
                     birth = null;
                 }
                 if(birth.HasValue)
                 {
                     model.Birthdate = birth;
                 }
             }


             else if (array[0].ToUpper() == DOMAIN_ORG)
             {
                 // Only the first two ';' components are used: 'Org;Sales;Team' sets Company 'Org'
                 // and Department 'Sales'. An empty component leaves the existing value unchanged.
                 var companys = ParseValue(array[2]);
                 if (companys != null && companys.Count() > 0)
                 {
                     if (!string.IsNullOrEmpty(companys[0]))
                     {
                         model.Company = companys[0];
                     }
                     if (companys.Count() > 1 && !string.IsNullOrEmpty(companys[1]))
                     {
                         model.Department = companys[1];
                     }
                     
                 }
             }
             else if (array[0].ToUpper() ==DOMAIN_TITLE )
             {
                 model.JobTitle = array[2];
             }
             else if (array[0].ToUpper() == DOMAIN_TEL)
             {
               // Parameters come from the middle element. That element is empty when the line has
               // no ';' before its ':', so ParseValue returns null and the type falls back to
               // 'other'. Each TEL line adds a new entry and repeated numbers are not merged. The
               // list is created on first use, so a contact with no phone lines keeps
               // PhoneNumberList null.
               var  mobielTyparray= ParseValue(array[1]);
                PhoneNumberDetailViewModel mobileModel = new PhoneNumberDetailViewModel();
                 mobileModel.Number = array[2];
                 if (mobielTyparray != null && mobielTyparray.Count() > 0)
                 {
                     
                     GetMobielType(mobielTyparray, mobileModel);
                     

                 }
                 else
                 {
                     mobileModel.Type = "other";
                 }
                 if (model.PhoneNumberList == null)
                 {
                     model.PhoneNumberList = new List<PhoneNumberDetailViewModel>();
                 }
                 model.PhoneNumberList.Add(mobileModel);
             }

             else if (array[0].ToUpper() == DOMAIN_EMAIL)
             {
                 // Follows the same pattern as TEL: one new entry per line, the type 'other' when
                 // there are no parameters, and the list created on first use.
                 var  emailTyparray= ParseValue(array[1]);
                 EmailDetailViewModel emailModel=new EmailDetailViewModel ();
                 emailModel.Email=array[2];
                 if (emailTyparray != null && emailTyparray.Count() > 0)
                 {

                     GetEmailType(emailTyparray, emailModel);


                 }
                 else
                 {
                     emailModel.Type = "other";
                 }
                 if (model.EmailList == null)
                 {
                     model.EmailList = new List<EmailDetailViewModel>();
                 }
                 model.EmailList.Add(emailModel);

                 

             }
             else if (array[0].ToUpper() == DOMAIN_URL)
             {
                 // CutLine splits only at the first ':', so a value that itself contains ':' is
                 // kept whole; 'URL:a:b' stores 'a:b'.
                 var urlarray = ParseValue(array[1]);

                 URLDetailViewModel urlModel = new URLDetailViewModel();
                 urlModel.URL = array[2];
                 if (urlarray != null && urlarray.Count() > 0)
                 {
                     GetURLType(urlarray, urlModel);
                 }
                 else
                 {
                     urlModel.Type = "other";
                 }


                 if (model.URLList == null)
                 {
                     model.URLList = new List<URLDetailViewModel>();
                 }
                 model.URLList.Add(urlModel);
             }
             else if (array[0].ToUpper() == DOMAIN_RELATION)
             {
                 // Follows the same pattern as TEL, with the value stored as the related name.
                 var relationArray = ParseValue(array[1]);

                 RelatedNameDetailViewModel relationmodel = new RelatedNameDetailViewModel();
                 relationmodel.Name = array[2];
                 if (relationArray != null && relationArray.Count() > 0)
                 {
                     GetRelationType(relationArray, relationmodel);
                 }
                 else
                 {
                     relationmodel.Type = "other";
                 }


                 if (model.RelatedNameList == null)
                 {
                     model.RelatedNameList = new List<RelatedNameDetailViewModel>();
                 }
                 model.RelatedNameList.Add(relationmodel);
             }
             else if (array[0].ToUpper() == DOMAIN_ADR)
             {
                 // The value must split into exactly seven ';' components. The first two are not
                 // used, and components two to six become Street, City, State, PostalCode and
                 // Country. For example, ';;S;C;R;P;K' fills all five fields, while a value with
                 // six or eight components adds no address at all. The type is resolved only for
                 // an accepted address.
                 var streetarray = ParseValue(array[2]);
                 StreetDetailViewModel streetmodel = new StreetDetailViewModel();
                 if (streetarray != null && streetarray.Count() == 7)
                 {
                     if (streetarray[2] != null)
                     {
                         streetmodel.Street = streetarray[2];
                     }

                     if (streetarray[3] != null)
                     {
                         streetmodel.City = streetarray[3];
                     }
                     if (streetarray[4] != null)
                     {
                         streetmodel.State = streetarray[4];
                     }

                     if (streetarray[5] != null)
                     {
                         streetmodel.PostalCode = streetarray[5];
                     }
                     if (streetarray[6] != null)
                     {
                         streetmodel.Country = streetarray[6];
                     }

                     var typearray = ParseValue(array[1]);
                     if (typearray != null && typearray.Count() > 0)
                     {
                         GetAddressType(typearray, streetmodel);


                     }
                     else
                     {
                         streetmodel.Type = "other";
                     }
                     if (model.StreetAddressList == null)
                     {
                         model.StreetAddressList = new List<StreetDetailViewModel>();
                     }
                     model.StreetAddressList.Add(streetmodel);
                 }

             }
             else if (array[0].ToUpper() == DOMAIN_IM)
             {
                 // With no parameters, the entry gets type 'other' and the same default service
                 // string that GetIMType starts from.
                 var imarray = ParseValue(array[1]);

                 IMDetailViewModel immodel = new IMDetailViewModel();
                 immodel.User = array[2];
                 if (imarray != null && imarray.Count() > 0)
                 {
                     GetIMType(imarray, immodel);
                 }
                 else
                 {
                     immodel.Type = "other";
                   immodel.Service = "AIM";
                 }


                 if (model.IMList == null)
                 {
                     model.IMList = new List<IMDetailViewModel>();
                 }
                 model.IMList.Add(immodel);
             }
             else if (array[0].ToUpper() == DOMAIN_DATE)
             {
                 // Parsed the same way as BDAY, but a value that fails to parse drops the whole
                 // entry. DateList therefore only holds entries that have a date, and the type is
                 // resolved only after a successful parse.
                 var datearray = ParseValue(array[1]);

                 DateDetailViewModel datemodel = new DateDetailViewModel();
                 DateTime? vvv=null;
                 try
                 {
                     if (array[2].Count() == 8)
                     {
                         vvv = DateTime.ParseExact(array[2], "yyyyMMdd", Thread.CurrentThread.CurrentCulture);
                     }
                     else
                     {
                         vvv = Convert.ToDateTime(array[2]);
                     }
                 }
                 catch
                 {
                     vvv=null;
                 }
                 if (vvv.HasValue)
                 {
                     datemodel.Date = vvv;

                     if (datearray != null && datearray.Count() > 0)
                     {
                         GetDateType(datearray, datemodel);
                     }
                     else
                     {
                         datemodel.Type = "other";
                     }


                     if (model.DateList == null)
                     {
                         model.DateList = new List<DateDetailViewModel>();
                     }
                     model.DateList.Add(datemodel);
                 }
             }
             
         }
     }

     /// <summary>
     /// The parameters are the ';'-separated pieces of the middle element. A 'TYPE=' piece (prefix
     /// matched case-insensitively) is split on ',', and each of its pieces is collected
     /// upper-cased, just like a bare parameter. The first piece that starts with 'IT-' (matched
     /// case-sensitively) and is longer than three characters becomes a custom label: Type gets the
     /// rest, IsComstomLabel is set, and the method returns at once, ignoring any later parameters.
     /// Otherwise, the collected tokens are checked in a fixed priority order.
     /// </summary>
     private string GetMobielType(string[] ParseValue,PhoneNumberDetailViewModel phonemodel)
     {
         string resulttype = "other";
         List<string> typelist = new List<string>();
         foreach (var vvv in ParseValue)
         {
             if (!string.IsNullOrEmpty(vvv))
             {
                 // A bare 'TYPE=' of length five is not split. It falls to the else branch and is
                 // collected as the token 'TYPE=', which matches nothing.
                 if (vvv.ToUpper().StartsWith("TYPE=") && vvv.Count() > 5)
                 {
                     
                     string indelx = vvv.Substring(5);
                     var subarray = indelx.Split(new char[] { ',' });
                     if (subarray != null)
                     {
                         foreach (var sub in subarray)
                         {
                             if (!string.IsNullOrEmpty(sub))
                             {
                                 if (sub.StartsWith("IT-"))
                                 {
                                     // A piece that is exactly 'IT-' is neither used as a label
                                     // nor collected.
                                     if (sub.Count() > 3)
                                     {
                                         phonemodel.Type = sub.Substring(3);
                                         phonemodel.IsComstomLabel = true;
                                         return sub.Substring(3);
                                     }
                                 }
                                 else
                                 {
                                     typelist.Add(sub.ToUpper());
                                 }
                             }
                         }
                     }

                     
                 }
                 else
                 {
                     if (vvv.StartsWith("IT-"))
                     {
                         if (vvv.Count() > 3)
                         {
                             phonemodel.Type = vvv.Substring(3);
                             phonemodel.IsComstomLabel = true;
                             return vvv.Substring(3);
                         }
                     }
                     else
                     {
                         typelist.Add(vvv.ToUpper());
                     }
                 }
             }
         }
         // Priority order: PAGER first, then FAX (combined with WORK or HOME, otherwise 'other
         // fax'), then CELL, PREF, WORK and HOME. 'TYPE=WORK,FAX' gives 'work fax',
         // 'TYPE=CELL;PREF' gives 'mobile', and a lone 'VOICE' leaves 'other'.
         if (typelist.Count > 0)
         {
             if (typelist.Contains("PAGER"))
             {
                 resulttype = "pager";
             }
             else if (typelist.Contains("FAX"))
             {
                 if (typelist.Contains("WORK"))
                 {
                     resulttype = "work fax";
                 }
                 else if (typelist.Contains("HOME"))
                 {
                     resulttype = "home fax";
                 }
                 else
                 {
                     resulttype = "other fax";
                 }
             }
             else if (typelist.Contains("CELL"))
             {
                 resulttype = "mobile";
             }
             else if (typelist.Contains("PREF"))
             {
                 resulttype = "main";
             }
             else if (typelist.Contains("WORK"))
             {
                 resulttype = "work";
             }
             else if (typelist.Contains("HOME"))
             {
                 resulttype = "home";
             }
         }
         phonemodel.Type = resulttype;
         return resulttype;


     }

     /// <summary>
     /// Walks the parameters the same way as GetMobielType. Only WORK and HOME are recognised, and
     /// WORK wins when both appear, so 'TYPE=INTERNET,HOME' gives 'home' and 'TYPE=HOME,WORK' gives
     /// 'work'.
     /// </summary>
     private string GetEmailType (string[] ParseValue,EmailDetailViewModel emailemodel)
     {
         string resulttype = "other";
         List<string> typelist = new List<string>();
         foreach (var vvv in ParseValue)
         {
             if (!string.IsNullOrEmpty(vvv))
             {
                 if (vvv.ToUpper().StartsWith("TYPE=") && vvv.Count() > 5)
                 {
                     string indelx = vvv.Substring(5);
                     var subarray = indelx.Split(new char[] { ',' });
                     if(subarray != null && subarray.Count()>0)
                     {
                         foreach (var sub in subarray)
                         {
                             if (!string.IsNullOrEmpty(sub))
                             {
                                 if (sub.StartsWith("IT-"))
                                 {
                                     if (sub.Count() > 3)
                                     {
                                         emailemodel.Type = sub.Substring(3);
                                         emailemodel.IsComstomLabel = true;
                                         return sub.Substring(3);
                                     }
                                 }
                                 else
                                 {
                                     typelist.Add(sub.ToUpper());
                                 }
                             }

                         }
                     }


                     
                 }
                 else
                 {
                     if (vvv.StartsWith("IT-"))
                     {
                         if (vvv.Count() > 3)
                         {
                             emailemodel.Type = vvv.Substring(3);
                             emailemodel.IsComstomLabel = true;
                             return vvv.Substring(3);
                         }
                     }
                     else
                     {
                         typelist.Add(vvv.ToUpper());
                     }
                 }

             }
         }
         if (typelist.Count > 0)
         {
             if (typelist.Contains("WORK"))
             {
                 resulttype = "work";
             }
             else if (typelist.Contains("HOME"))
             {
                 resulttype = "home";
             }
             else
             {
                 resulttype = "other";
             }
         }
         emailemodel.Type = resulttype;
         return resulttype;

     }

     /// <summary>
     /// Walks the parameters the same way, but inside a 'TYPE=' list the 'IT-' test and the length
     /// test are joined. A lone 'IT-' there is therefore collected as a token instead of being
     /// skipped. 'HOME PAGE' matches only when the token itself contains that space, as in
     /// 'TYPE=HOME PAGE', and it outranks WORK and HOME.
     /// </summary>
     private string GetURLType(string[] ParseValue, URLDetailViewModel urlmodel)
     {
         string resulttype = "other";
         List<string> typelist = new List<string>();
         foreach (var vvv in ParseValue)
         {
             if (!string.IsNullOrEmpty(vvv))
             {
                 if (vvv.ToUpper().StartsWith("TYPE=") && vvv.Count() > 5)
                 {
                     string indelx = vvv.Substring(5);
                     var subarray = indelx.Split(new char[] { ',' });
                     if (subarray != null)
                     {
                         foreach (var sub in subarray)
                         {
                             if (!string.IsNullOrEmpty(sub))
                             {
                                 if (sub.StartsWith("IT-") && (sub.Count() > 3))
                                 {
                                     urlmodel.Type = sub.Substring(3);
                                     urlmodel.IsComstomLabel = true;
                                     return sub.Substring(3);
                                 }
                                 else
                                 {
                                     typelist.Add(sub.ToUpper());
                                 }
                             }

                         }
                     }


                     
                 }
                 else
                 {
                     if (vvv.StartsWith("IT-"))
                     {
                         if (vvv .Count() > 3)
                         {
                             urlmodel.Type = vvv.Substring(3);
                             urlmodel.IsComstomLabel = true;
                             return vvv.Substring(3);
                         }
                     }
                     else
                     {
                         typelist.Add(vvv.ToUpper());
                     }
                 }

             }
         }
         if (typelist.Count > 0)
         {
             if (typelist.Contains("HOME PAGE"))
             {
                 resulttype = "home page";
             }
             else if (typelist.Contains("WORK"))
             {
                 resulttype = "work";
             }
             else if (typelist.Contains("HOME"))
             {
                 resulttype = "home";
             }
             
             else
             {
                 resulttype = "other";
             }
         }
         urlmodel.Type = resulttype;
         return resulttype;

     }

     /// <summary>
     /// Walks the parameters the same way as GetURLType. The first keyword found in the order
     /// tested below wins, so 'TYPE=FRIEND,MOTHER' gives 'mother' because MOTHER is tested first.
     /// </summary>
     private string GetRelationType(string[] ParseValue, RelatedNameDetailViewModel relationmodel)
     {
         string resulttype = "other";
         List<string> typelist = new List<string>();
         foreach (var vvv in ParseValue)
         {
             if (!string.IsNullOrEmpty(vvv))
             {
                 if (vvv.ToUpper().StartsWith("TYPE=") && vvv.Count() > 5)
                 {
                     string indelx = vvv.Substring(5);
                     var subarray = indelx.Split(new char[] { ',' });
                     if (subarray != null)
                     {
                         foreach (var sub in subarray)
                         {
                             if (!string.IsNullOrEmpty(sub))
                             {
                                 if (sub.StartsWith("IT-")&&sub.Count()>3)
                                 {
                                     relationmodel.Type = sub.Substring(3);
                                     relationmodel.IsComstomLabel = true;
                                     return sub.Substring(3);
                                 }
                                 else
                                 {
                                     typelist.Add(sub.ToUpper());
                                 }
                             }

                         }
                     }


                     
                 }
                 else
                 {
                     if (vvv.StartsWith("IT-"))
                     {
                         if (vvv.Count() > 3)
                         {
                             relationmodel.Type = vvv.Substring(3);
                             relationmodel.IsComstomLabel = true;
                             return vvv.Substring(3);
                         }
                     }
                     else
                     {
                         typelist.Add(vvv.ToUpper());
                     }
                 }

             }
         }
         if (typelist.Count > 0)
         {
             if (typelist.Contains("MOTHER"))
             {
                 resulttype = "mother";
             }
             else if (typelist.Contains("FATHER"))
             {
                 resulttype = "father";
             }
             else if (typelist.Contains("PARENT"))
             {
                 resulttype = "parent";
             }
             else if (typelist.Contains("BROTHER"))
             {
                 resulttype = "brother";
             }
             else if (typelist.Contains("SISTER"))
             {
                 resulttype = "sister";
             }
             else if (typelist.Contains("CHILD"))
             {
                 resulttype = "child";
             }
             else if (typelist.Contains("FRIEND"))
             {
                 resulttype = "friend";
             }
             else if (typelist.Contains("SPOUSE"))
             {
                 resulttype = "spouse";
             }
             else if (typelist.Contains("PARTNER"))
             {
                 resulttype = "partner";
             }
             else if (typelist.Contains("ASSISTANT"))
             {
                 resulttype = "assistant";
             }
             else if (typelist.Contains("MANAGER"))
             {
                 resulttype = "manager";
             }
             else
             {
                 resulttype = "other";
             }
         }
         relationmodel.Type = resulttype;
         return resulttype;

     }
     /// <summary>
     /// Only ANNIVERSARY is recognised, and any other collected tokens give 'other'. A custom 'IT-'
     /// label still takes precedence and returns at once, as in the other helpers.
     /// </summary>
     private string GetDateType(string[] ParseValue, DateDetailViewModel datemodel)
     {
         string resulttype = "other";
         List<string> typelist = new List<string>();
         foreach (var vvv in ParseValue)
         {
             if (!string.IsNullOrEmpty(vvv))
             {
                 if (vvv.ToUpper().StartsWith("TYPE=") && vvv.Count() > 5)
                 {
                     string indelx = vvv.Substring(5);
                     var subarray = indelx.Split(new char[] { ',' });
                     if (subarray != null)
                     {
                         foreach (var sub in subarray)
                         {
                             if (!string.IsNullOrEmpty(sub))
                             {
                                 if (sub.StartsWith("IT-"))
                                 {
                                     if (sub.Count() > 3)
                                     {
                                         datemodel.Type = sub.Substring(3);
                                         datemodel.IsComstomLabel = true;
                                         return sub.Substring(3);
                                     }
                                 }
                                 else
                                 {
                                     typelist.Add(sub.ToUpper());
                                 }
                             }

                         }
                     }


                     
                 }
                 else
                 {
                     if (vvv.StartsWith("IT-"))
                     {
                         if (vvv.Count() > 3)
                         {
                             datemodel.Type = vvv.Substring(3);
                             datemodel.IsComstomLabel = true;
                             return vvv.Substring(3);
                         }
                     }
                     else
                     {
                         typelist.Add(vvv.ToUpper());
                     }
                 }

             }
         }
         if (typelist.Count > 0)
         {
             if (typelist.Contains("ANNIVERSARY"))
             {
                 resulttype = "anniversary";
             }
             else
             {
                 resulttype = "other";
             }
     
         }
         datemodel.Type = resulttype;
         return resulttype;

     }
     /// <summary>
     /// Resolves both the entry type and the service. Unlike the other helpers, an 'IT-' label
     /// inside a TYPE= list only ends that list, not the whole method. The remaining parameters are
     /// still collected so the service can be found, and isspecial keeps the label from being
     /// replaced by work or home. Bare parameters outside TYPE= are collected with no 'IT-' test at
     /// all.
     /// </summary>
     private string GetIMType(string[] ParseValue, IMDetailViewModel phonemodel)
     {
         bool isspecial = false;
         string resulttype = "other";
         // The service starts at a default, so every IM entry ends up with a non-empty service
         // string even when no service keyword appears.
         phonemodel.Service = "AIM";
         List<string> typelist = new List<string>();
         foreach (var vvv in ParseValue)
         {
             if (!string.IsNullOrEmpty(vvv))
             {
                 if (vvv.ToUpper().StartsWith("TYPE=") && vvv.Count() > 5)
                 {
                     string indelx = vvv.Substring(5);
                     var subarray = indelx.Split(new char[] { ',' });
                     if (subarray != null)
                     {
                         foreach (var sub in subarray)
                         {
                             if (!string.IsNullOrEmpty(sub))
                             {
                                 if (sub.StartsWith("IT-"))
                                 {
                                     if (sub.Count() > 3)
                                     {
                                         phonemodel.Type = sub.Substring(3);
                                         phonemodel.IsComstomLabel = true;
                                         isspecial = true;
                                         resulttype = sub.Substring(3);
                                         // break leaves only the inner loop. A later 'TYPE='
                                         // parameter with another 'IT-' piece would overwrite this
                                         // label.
                                         break;
                                     }
                                 }
                                 else
                                 {
                                     typelist.Add(sub.ToUpper());
                                 }
                             }

                         }
                     }


                     
                 }
                 else
                 {
                     typelist.Add(vvv.ToUpper());
                 }

             }
         }
         // When nothing was collected, this block is skipped. resulttype then holds the custom
         // label if one was found, or stays 'other'.
         if (typelist.Count > 0)
         {
             if (!isspecial)
             {
                 if (typelist.Contains("WORK"))
                 {
                     resulttype = "work";
                 }
                 else if (typelist.Contains("HOME"))
                 {
                     resulttype = "home";
                 }
                 else
                 {
                     resulttype = "other";
                 }
             }
             
             if(string.IsNullOrEmpty(resulttype))
             {
                 resulttype = "other";
             }

             // Service keywords are checked in this fixed order, and the first one present wins.
             // An unknown or absent keyword keeps the default, so 'TYPE=HOME' alone gives type
             // 'home' with the default service.
             if (typelist.Contains("AIM"))
             {
                 phonemodel.Service = "AIM";
             }
             else if (typelist.Contains("GOOGLETALK"))
             {
                 phonemodel.Service = "Google Talk";
             }
             else if (typelist.Contains("YAHOO"))
             {
                 phonemodel.Service = "Yahoo";
             }
             else if (typelist.Contains("MSN"))
             {
                 phonemodel.Service = "MSN";
             }
             else if (typelist.Contains("ICQ"))
             {
                 phonemodel.Service = "ICQ";
             }
             else if (typelist.Contains("JABBER"))
             {
                 phonemodel.Service = "Jabber";
             }
             else if (typelist.Contains("SKYPE"))
             {
                 phonemodel.Service = "Skype";
             }
             else if (typelist.Contains("QQ"))
             {
                 phonemodel.Service = "QQ";
             }
             else if (typelist.Contains("FACEBOOK"))
             {
                 phonemodel.Service = "Facebook";
             }
             else if (typelist.Contains("GADUGADU"))
             {
                 phonemodel.Service = "Gadu-Gadu";
             }
             else
             {
                 phonemodel.Service = "AIM";
             }

         }
         // When a custom label was found, this writes the same label again, because resulttype
         // holds it.
         phonemodel.Type = resulttype;
         return resulttype;


     }
     /// <summary>
     /// Walks the parameters the same way as GetEmailType: WORK beats HOME, anything else gives
     /// 'other', and an 'IT-' label returns at once.
     /// </summary>
     private string GetAddressType(string[] ParseValue, StreetDetailViewModel streetmodel)
     {
         string resulttype = "other";
         List<string> typelist = new List<string>();
         foreach (var vvv in ParseValue)
         {
             if (!string.IsNullOrEmpty(vvv))
             {
                 if (vvv.ToUpper().StartsWith("TYPE=") && vvv.Count() > 5)
                 {
                     string indelx = vvv.Substring(5);
                     var subarray = indelx.Split(new char[] { ',' });
                     if (subarray != null)
                     {
                         foreach (var sub in subarray)
                         {
                             if (!string.IsNullOrEmpty(sub))
                             {
                                 if (sub.StartsWith("IT-"))
                                 {
                                     if (sub.Count() > 3)
                                     {
                                         streetmodel.Type = sub.Substring(3);
                                         streetmodel.IsComstomLabel = true;
                                         return sub.Substring(3);
                                     }
                                 }
                                 else
                                 {
                                     typelist.Add(sub.ToUpper());
                                 }
                             }

                         }
                     }


                     
                 }
                 else
                 {
                     if (vvv.StartsWith("IT-"))
                     {
                         if (vvv.Count() > 3)
                         {
                             streetmodel.Type = vvv.Substring(3);
                             streetmodel.IsComstomLabel = true;
                             return vvv.Substring(3);
                         }
                     }
                     else
                     {
                         typelist.Add(vvv.ToUpper());
                     }
                 }

             }
         }
         if (typelist.Count > 0)
         {
             if (typelist.Contains("WORK"))
             {
                 resulttype = "work";
             }
             else if (typelist.Contains("HOME"))
             {
                 resulttype = "home";
             }
             else
             {
                 resulttype = "other";
             }

         }
         streetmodel.Type = resulttype;
         return resulttype;

     }

     /// <summary>
     /// Splits on every ';' with no escape handling and keeps empty pieces, so 'a;;b' gives three
     /// elements with an empty middle one. Null or empty input gives null, which callers treat as
     /// no parameters.
     /// </summary>
     private string[] ParseValue(string str)
     {
         if (!string.IsNullOrEmpty(str))
         {
             var array1 = str.Split(new char[] { ';' });
             return array1;
         }
         return null;
     }

     /// <summary>
     /// Returns [name, parameter text, value] or null. The line is trimmed and cut at its first
     /// ':', and the part before that is cut again at its first ';'. 'TEL;TYPE=CELL;PREF:123' gives
     /// 'TEL', 'TYPE=CELL;PREF', '123', and 'FN:Ann' gives 'FN', '', 'Ann'.
     /// </summary>
     private string[] CutLine(string str)
     {
         var result = new string[3];
         if (string.IsNullOrEmpty(str))
         {
             return null;
         }
         str = str.Trim();
         var semiindex = IndexOfFirstChar(':', str);
         // IndexOfFirstChar rejects a ':' at the very start or end, so 'TEL:' and ':123' give
         // null, just like a line with no ':' at all.
         if (semiindex < 0)
         {
             return null;
         }
         string value1 = str.Substring(semiindex + 1);
         string type1 = str.Substring(0, semiindex);
         if (string.IsNullOrEmpty(value1) || string.IsNullOrEmpty(type1))
         {
             return null;
         }
         // With no ';' in the name part, the parameter text is the empty string rather than null.
         // ParseValue then returns null for it, which the callers read as no parameters.
         if (!type1.Contains(';'))
         {
             result[0] = type1;
             result[1] = "";
             result[2] = value1;
             return result;
         }

         // type1 is known to contain ';' at this point, so -1 can only come from a ';' at its
         // first or last position, as in 'TEL;:1'. Such a line is rejected.
         var semiindex1 = IndexOfFirstChar(';', type1);
         if (semiindex1 < 0)
         {
             return null;
         }
         string modifier = type1.Substring(semiindex1 + 1);
         string name = type1.Substring(0, semiindex1);
         if(string.IsNullOrEmpty(name))
         {
             return null;
         }
         result[0] = name;
         result[1] = string.IsNullOrEmpty(modifier) ? "" : modifier;
         result[2] = value1;

         return result;
     }

     /// <summary>
     /// Returns the index of the first c, or -1 when str is empty, does not contain c, or has its
     /// first c at index 0 or at the last index. ':abc' and 'abc:' give -1, while 'a:b' gives 1.
     /// </summary>
     private int IndexOfFirstChar(char c, string str)
     {
         if (string.IsNullOrEmpty(str))
         {
             return -1;
         }
         if (!str.Contains(c))
         {
             return -1;
         }
         var index1 = str.IndexOf(c);
         if (index1 < 1 || index1 == str.Count() - 1)
         {
             return -1;
         }
         return index1;
     }

     /// <summary>
     /// Returns a dictionary from contact key to that contact's sections. It returns null for a
     /// null or empty list, or when no contact produced any section. The per-contact key comes from
     /// singlePerIndex, and numberIndex is reset before each contact.
     /// </summary>
     public Dictionary<string, object> BuildTopDic(List<ContactDetailViewModel> modellist)
     {

         if (modellist == null || modellist.Count == 0)
         {
             return null;
         }
         Dictionary<string, object> topdic = new Dictionary<string, object>();
         foreach (var model in modellist)
         {
             numberIndex = 0;
             Dictionary<string, object> subdic = new Dictionary<string, object>();
             singlePerIndex++;
             AddAllInfro(subdic, model);
             if (subdic.Count() > 0)
             {
                 // The counter was incremented before AddAllInfro, so the child records built
                 // there name this key, and keys never repeat within one instance (Dictionary.Add
                 // would throw on a duplicate key).
                 topdic.Add(singlePerIndex.ToString(), subdic);
             }
             else
             {
                 // Rolling the counter back lets the next contact reuse the number of a contact
                 // that produced nothing, so the keys stay consecutive. With the starting value,
                 // contacts A, then an empty one, then B get keys '62' and '63'.
                 singlePerIndex--;
             }


         }
         if (topdic.Count > 0)
         {
             return topdic;
         }
         else
         {
             return null;
         }

     }

     /// <summary>
     /// Each section is added under its own entity-string key, so it appears at most once per
     /// contact. The builders run one after another and each restarts numberIndex, so each
     /// section's child keys start at '0' on their own. The name section is always built but only
     /// added when at least one of its fields is set.
     /// </summary>
     private void AddAllInfro(Dictionary<string, object> personalDic, ContactDetailViewModel model)
     {
         AddNameInfor(personalDic, model);
         if (model.PhoneNumberList != null && model.PhoneNumberList.Count > 0)
         {
             AddNumberInfo(personalDic, model);
         }
         if (model.EmailList != null && model.EmailList.Count > 0)
         {
             AddEmailInfo(personalDic, model);
         }
         if (model.URLList != null && model.URLList.Count > 0)
         {
             AddURLInfo(personalDic, model);
         }
         if (model.IMList != null && model.IMList.Count > 0)
         {
             AddIMInfo(personalDic, model);
         }
         if (model.DateList != null && model.DateList.Count > 0)
         {
             AddDateInfo(personalDic, model);
         }
         if (model.StreetAddressList != null && model.StreetAddressList.Count > 0)
         {
             AddAddressInfo(personalDic, model);
         }
         if (model.RelatedNameList != null && model.RelatedNameList.Count > 0)
         {
             AddRelationInfo(personalDic, model);
         }
     }

     /// <summary>
     /// Puts each non-empty scalar property under its fixed key, with Birthdate stored as a
     /// DateTime. The two marker entries are added only when at least one field was set, so a
     /// contact that has only detail lists gets no name section.
     /// </summary>
     private void AddNameInfor(Dictionary<string, object> personalDic, ContactDetailViewModel model)
     {
         Dictionary<string, object> subdic = new Dictionary<string, object>();
         if (!string.IsNullOrEmpty(model.FirstName))
         {
             subdic.Add("first name", model.FirstName);
         }
         if (!string.IsNullOrEmpty(model.LastName))
         {
             subdic.Add("last name", model.LastName);
         }
         if (!string.IsNullOrEmpty(model.Prefix))
         {
             subdic.Add("title", model.Prefix);
         }
         if (!string.IsNullOrEmpty(model.Suffix))
         {
             subdic.Add("suffix", model.Suffix);
         }
         if (!string.IsNullOrEmpty(model.LastNameYomi))
         {
             subdic.Add("last name yomi", model.LastNameYomi);
         }
         if (!string.IsNullOrEmpty(model.FirstNameYomi))
         {
             subdic.Add("first name yomi", model.FirstNameYomi);
         }
         if (!string.IsNullOrEmpty(model.MiddleName))
         {
             subdic.Add("middle name", model.MiddleName);
         }
         if (!string.IsNullOrEmpty(model.Notes))
         {
             subdic.Add("notes", model.Notes);
         }
         if (!string.IsNullOrEmpty(model.NickName))
         {
             subdic.Add("nick name", model.NickName);
         }
         if (model.Birthdate.HasValue)
         {
             subdic.Add("birthday", model.Birthdate.Value);
         }

         if (!string.IsNullOrEmpty(model.Department))
         {
             subdic.Add("department", model.Department);
         }
         if (!string.IsNullOrEmpty(model.Company))
         {
             subdic.Add("company name", model.Company);
         }
         if (!string.IsNullOrEmpty(model.JobTitle))
         {
             subdic.Add("job title", model.JobTitle);
         }
         if (subdic.Count() > 0)
         {
             subdic.Add("display as company", "person");
             subdic.Add("com.apple.syncservices.RecordEntityName", "com.apple.contacts.Contact");
             personalDic.Add("com.apple.contacts.Contact", subdic);

         }



     }

     /// <summary>
     /// An address is exported only when it has a type and at least one of its five text fields.
     /// numberIndex advances only for addresses actually added, so the keys run '0', '1', ... with
     /// no gaps.
     /// </summary>
     private void AddAddressInfo(Dictionary<string, object> personalDic, ContactDetailViewModel model)
     {
         if (model.StreetAddressList == null || model.StreetAddressList.Count == 0)
         {
             return;
         }
         numberIndex = 0;

         var subdic = new Dictionary<string, object>();
         string entitystr = "com.apple.contacts.Street Address";
         foreach (var addressmodel in model.StreetAddressList)
         {
             if (!string.IsNullOrEmpty(addressmodel.Type))
             {
                 if (!string.IsNullOrEmpty(addressmodel.Country) || !string.IsNullOrEmpty(addressmodel.PostalCode) || !string.IsNullOrEmpty(addressmodel.City) || !string.IsNullOrEmpty(addressmodel.Street) || !string.IsNullOrEmpty(addressmodel.State))
                 {
                     AddSingleStreetInfo(subdic, addressmodel);
                 }
             }

         }
         if (subdic.Count() > 0 && !string.IsNullOrEmpty(entitystr))
         {
             personalDic.Add(entitystr, subdic);
         }
     }

     /// <summary>
     /// A custom label is exported as type 'other' plus a 'label' entry holding the label text;
     /// otherwise the resolved type is used directly. Empty fields are left out. The 'contact'
     /// entry is a one-element list holding the current contact key, which ties the record to its
     /// parent's key in BuildTopDic's result.
     /// </summary>
     private void AddSingleStreetInfo(Dictionary<string, object> dic, StreetDetailViewModel detailmodel)
     {
         var vdic = new Dictionary<string, object>();
         if (detailmodel.IsComstomLabel)
         {
             vdic.Add("type", "other");
             vdic.Add("label", detailmodel.Type);

         }
         else
         {
             vdic.Add("type", detailmodel.Type);
         }

         if (!string.IsNullOrEmpty(detailmodel.State))
         {
             vdic.Add("state", detailmodel.State);
         }
         if (!string.IsNullOrEmpty(detailmodel.Country))
         {
             vdic.Add("country", detailmodel.Country);
         }
         if (!string.IsNullOrEmpty(detailmodel.PostalCode))
         {
             vdic.Add("postal code", detailmodel.PostalCode);
         }
         if (!string.IsNullOrEmpty(detailmodel.Street))
         {
             vdic.Add("street", detailmodel.Street);
         }
         if (!string.IsNullOrEmpty(detailmodel.City))
         {
             vdic.Add("city", detailmodel.City);
         }

         List<object> contactlist1 = new List<object>();
         contactlist1.Add(singlePerIndex);
         vdic.Add("contact", contactlist1);
         vdic.Add("com.apple.syncservices.RecordEntityName", "com.apple.contacts.Street Address");


         // Dictionary.Add throws on a duplicate key, so the increment after each add is what keeps
         // keys unique within a section.
         dic.Add(numberIndex.ToString(), vdic);
         numberIndex++;


     }

     /// <summary>
     /// Entries without a type or a number are skipped. The type text 'other fax' is replaced by a
     /// fixed token literal before export, while all other types, including custom labels, pass
     /// through unchanged. For three numbers where the second has no number, the keys are '0' and
     /// '1'.
     /// </summary>
     private void AddNumberInfo(Dictionary<string, object> personalDic, ContactDetailViewModel model)
     {
         if (model.PhoneNumberList == null || model.PhoneNumberList.Count == 0)
         {
             return;
         }
         numberIndex = 0;

         var subdic = new Dictionary<string, object>();
         string entitystr = "com.apple.contacts.Phone Number";
         foreach (var phonemodel in model.PhoneNumberList)
         {
             if (!string.IsNullOrEmpty(phonemodel.Type) && !string.IsNullOrEmpty(phonemodel.Number))
             {
                 if (phonemodel.Type == "other fax")
                 {
                     AddSingleNumberInfo(subdic, phonemodel.Number, "_$!<OtherFAX>!$_",phonemodel.IsComstomLabel);
                 }
                 else
                 {
                     AddSingleNumberInfo(subdic, phonemodel.Number, phonemodel.Type,phonemodel.IsComstomLabel);
                 }
             }
         }
         if (subdic.Count() > 0 && !string.IsNullOrEmpty(entitystr))
         {
             personalDic.Add(entitystr, subdic);
         }
     }

     /// <summary>
     /// Uses the same record layout as AddSingleStreetInfo, with the number stored under 'value'.
     /// </summary>
     private void AddSingleNumberInfo(Dictionary<string, object> dic, string value,string type, bool special)
     {
         var vdic = new Dictionary<string, object>();
         vdic.Add("value", value);
         if (special)
         {
             vdic.Add("type", "other");
             vdic.Add("label", type);

         }
         else
         {
             vdic.Add("type", type);
         }
         List<object> contactlist1 = new List<object>();
         contactlist1.Add(singlePerIndex);
         vdic.Add("contact", contactlist1);
         vdic.Add("com.apple.syncservices.RecordEntityName", "com.apple.contacts.Phone Number");


         dic.Add(numberIndex.ToString(),vdic);
         numberIndex++;


     }

     /// <summary>
     /// Filters like AddNumberInfo, keeping entries that have both a type and an address, but no
     /// type text is rewritten.
     /// </summary>
     private void AddEmailInfo(Dictionary<string, object> personalDic, ContactDetailViewModel model)
     {

         if (model.EmailList == null || model.EmailList.Count == 0)
         {
             return;
         }
         numberIndex = 0;

         var subdic = new Dictionary<string, object>();
         string entitystr = "com.apple.contacts.Email Address";
         foreach (var emailmodel in model.EmailList)
         {
             if (!string.IsNullOrEmpty(emailmodel.Type) && !string.IsNullOrEmpty(emailmodel.Email))
             {

                 AddSingleEmailInfo(subdic, emailmodel.Email, emailmodel.Type, emailmodel.IsComstomLabel);
             }
         }
         if (subdic.Count() > 0 && !string.IsNullOrEmpty(entitystr))
         {
             personalDic.Add(entitystr, subdic);
         }
     }

     /// <summary>
     /// Uses the same layout as AddSingleNumberInfo, differing only in the entity-name string.
     /// </summary>
     private void AddSingleEmailInfo(Dictionary<string, object> dic, string value, string type, bool special)
     {
         var vdic = new Dictionary<string, object>();
         vdic.Add("value", value);
         if (special)
         {
             vdic.Add("type", "other");
             vdic.Add("label", type);

         }
         else
         {
             vdic.Add("type", type);
         }
         List<object> contactlist1 = new List<object>();
         contactlist1.Add(singlePerIndex);
         vdic.Add("contact", contactlist1);
         vdic.Add("com.apple.syncservices.RecordEntityName", "com.apple.contacts.Email Address");


         dic.Add(numberIndex.ToString(), vdic);
         numberIndex++;


     }

     /// <summary>
     /// Keeps entries that have both a type and a name. The loop variable is a related-name entry
     /// despite its name.
     /// </summary>
     private void AddRelationInfo(Dictionary<string, object> personalDic, ContactDetailViewModel model)
     {
         if (model.RelatedNameList == null || model.RelatedNameList.Count == 0)
         {
             return;
         }
         numberIndex = 0;

         var subdic = new Dictionary<string, object>();
         string entitystr = "com.apple.contacts.Related Name";
         foreach (var emailmodel in model.RelatedNameList)
         {
             if (!string.IsNullOrEmpty(emailmodel.Type) && !string.IsNullOrEmpty(emailmodel.Name))
             {

                 AddSingleRelationInfo(subdic, emailmodel.Name, emailmodel.Type, emailmodel.IsComstomLabel);
             }
         }
         if (subdic.Count() > 0 && !string.IsNullOrEmpty(entitystr))
         {
             personalDic.Add(entitystr, subdic);
         }
     }

     /// <summary>
     /// Uses the same layout as AddSingleNumberInfo, with the related name stored under 'value'.
     /// </summary>
     private void AddSingleRelationInfo(Dictionary<string, object> dic, string value, string type, bool special)
     {
         var vdic = new Dictionary<string, object>();
         vdic.Add("value", value);
         if (special)
         {
             vdic.Add("type", "other");
             vdic.Add("label", type);

         }
         else
         {
             vdic.Add("type", type);
         }
         List<object> contactlist1 = new List<object>();
         contactlist1.Add(singlePerIndex);
         vdic.Add("contact", contactlist1);
         vdic.Add("com.apple.syncservices.RecordEntityName", "com.apple.contacts.Related Name");


         dic.Add(numberIndex.ToString(), vdic);
         numberIndex++;


     }

     /// <summary>
     /// Keeps entries that have both a type and a URL, in list order.
     /// </summary>
     private void AddURLInfo(Dictionary<string, object> personalDic, ContactDetailViewModel model)
     {
         if (model.URLList == null || model.URLList.Count == 0)
         {
             return;
         }
         numberIndex = 0;

         var subdic = new Dictionary<string, object>();
         string entitystr = "com.apple.contacts.URL";
         foreach (var urlmodel in model.URLList)
         {
             if (!string.IsNullOrEmpty(urlmodel.Type) && !string.IsNullOrEmpty(urlmodel.URL))
             {

                 AddSingleURLInfo(subdic, urlmodel.URL, urlmodel.Type, urlmodel.IsComstomLabel);
             }
         }
         if (subdic.Count() > 0 && !string.IsNullOrEmpty(entitystr))
         {
             personalDic.Add(entitystr, subdic);
         }
     }

     /// <summary>
     /// Uses the same layout as AddSingleNumberInfo, with the URL stored under 'value'.
     /// </summary>
     private void AddSingleURLInfo(Dictionary<string, object> dic, string value, string type, bool special)
     {
         var vdic = new Dictionary<string, object>();
         vdic.Add("value", value);
         if (special)
         {
             vdic.Add("type", "other");
             vdic.Add("label", type);

         }
         else
         {
             vdic.Add("type", type);
         }
         List<object> contactlist1 = new List<object>();
         contactlist1.Add(singlePerIndex);
         vdic.Add("contact", contactlist1);
         vdic.Add("com.apple.syncservices.RecordEntityName", "com.apple.contacts.URL");


         dic.Add(numberIndex.ToString(), vdic);
         numberIndex++;


     }

     /// <summary>
     /// An entry is exported only when it has a type, a user name and a service.
     /// </summary>
     private void AddIMInfo(Dictionary<string, object> personalDic, ContactDetailViewModel model)
     {
         if (model.IMList == null || model.IMList.Count == 0)
         {
             return;
         }
         numberIndex = 0;

         var subdic = new Dictionary<string, object>();
         string entitystr = "com.apple.contacts.IM";
         foreach (var immodel in model.IMList)
         {
             if (!string.IsNullOrEmpty(immodel.Type) && !string.IsNullOrEmpty(immodel.User) && !string.IsNullOrEmpty(immodel.Service))
             {

                 AddSingleIMInfo(subdic, immodel.User, immodel.Type,immodel.Service,immodel.IsComstomLabel);
             }
         }
         if (subdic.Count() > 0 && !string.IsNullOrEmpty(entitystr))
         {
             personalDic.Add(entitystr, subdic);
         }
     }

     /// <summary>
     /// Normalises the service to a compact lower-case key by removing spaces and hyphens, so
     /// 'Ab-Cd Ef' becomes 'abcdef'. The user name goes under 'user' instead of 'value', and the
     /// record otherwise follows the common layout.
     /// </summary>
     private void AddSingleIMInfo(Dictionary<string, object> dic, string value, string type,string service,bool special)
     {
         var vdic = new Dictionary<string, object>();
         if (service.Contains(" "))
         {
             service = service.Replace(" ", "");
         }
         if (service.Contains("-"))
         {
             service = service.Replace("-", "");
         }
         service = service.ToLower();
         vdic.Add("user", value);
         vdic.Add("service", service);
         if (special)
         {
             vdic.Add("type", "other");
             vdic.Add("label", type);

         }
         else
         {
             vdic.Add("type", type);
         }
         List<object> contactlist1 = new List<object>();
         contactlist1.Add(singlePerIndex);
         vdic.Add("contact", contactlist1);
         vdic.Add("com.apple.syncservices.RecordEntityName", "com.apple.contacts.IM");


         dic.Add(numberIndex.ToString(), vdic);
         numberIndex++;


     }

     /// <summary>
     /// Keeps entries that have both a type and a date.
     /// </summary>
     private void AddDateInfo(Dictionary<string, object> personalDic, ContactDetailViewModel model)
     {
         if (model.DateList == null || model.DateList.Count == 0)
         {
             return;
         }
         numberIndex = 0;
         var subdic = new Dictionary<string, object>();
         string entitystr = "com.apple.contacts.Date";
         foreach (var datemodel in model.DateList)
         {
             if (!string.IsNullOrEmpty(datemodel.Type) && datemodel.Date.HasValue)
             {

                 AddSingleDateInfo(subdic, datemodel.Date, datemodel.Type, datemodel.IsComstomLabel);
             }
         }
         if (subdic.Count() > 0 && !string.IsNullOrEmpty(entitystr))
         {
             personalDic.Add(entitystr, subdic);
         }
     }

     /// <summary>
     /// value is boxed from DateTime?. AddDateInfo passes only entries that have a value, so the
     /// object stored under 'value' is a DateTime, not null.
     /// </summary>
     private void AddSingleDateInfo(Dictionary<string, object> dic, DateTime? value, string type, bool special)
     {
         var vdic = new Dictionary<string, object>();
         vdic.Add("value", value);
         if (special)
         {
             vdic.Add("type", "other");
             vdic.Add("label", type);

         }
         else
         {
             vdic.Add("type", type);
         }
         List<object> contactlist1 = new List<object>();
         contactlist1.Add(singlePerIndex);
         vdic.Add("contact", contactlist1);
         vdic.Add("com.apple.syncservices.RecordEntityName", "com.apple.contacts.Date");


         dic.Add(numberIndex.ToString(), vdic);
         numberIndex++;


     }

 }

}
