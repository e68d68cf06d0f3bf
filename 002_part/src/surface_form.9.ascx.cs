/*
 * Collects the values a user entered into the dynamically built surface form and saves them as one
 * field-data record per configured field. It also opens a nested child surface inside the parent
 * page. SaveBubbleData loads the field definitions and any data already stored for the item. For
 * each field it finds the matching control in pnlSurfaceForm by field name and converts the
 * control's value into the record's char, number, decimal, date, bool or lookup slot. Derived
 * fields are computed from other controls or from an aggregation query, unique fields are checked
 * first, and a registration email may be sent before everything is saved in one collection call.
 * PersistChildApp loads the child surface's .ascx, generating it first if the file is absent,
 * links it to this item and shows it in the parent's child placeholder.
 */
using System;
using System.Collections;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Data;
using framework_business;
using framework_library;
using Telerik.Web.UI;

public partial class controls_surface_surface_form : ISurfaceBase
{
	/// <summary>
	/// Returns false as soon as a unique field holds a duplicate, before the collection save at the
	/// end, and true after saving. A controlled-field definition updated earlier in the loop is
	/// already written by then.
	/// </summary>
	private bool SaveBubbleData(oSurfaceItem surfaceItem)
	{
		ArrayList dataElements = new ArrayList();
		// Field definitions for this item's surface. The same list is scanned again inside the
		// divide and lookup branches to find source fields.
		ArrayList fields = xData.GetTypedByCriteriaSpecific("recId", typeof(oSurfaceField), "surfaceId", surfaceItem.surfaceId.ToString(), "sequence", "pal_", false);
		// All stored data rows for this surface item, fetched once so each field's existing row
		// can be picked out in memory.
		DataTable evalData = xData.GetTypedByCriteriaSpecificTable("recId", typeof(oSurfaceFieldData), "surfaceId,surfaceItemId", $"{surfaceItem.surfaceId},{surfaceItem.recId}", "recId", "pal_", false);
		DataTable evalSubset = new DataTable();
		// Clone copies only the columns, giving an empty table with the right schema that is
		// refilled for each field.
		evalSubset = evalData.Clone();
		oSurfaceAction divideAction = new oSurfaceAction();
		oSurfaceAction lookUpAction = new oSurfaceAction();
		oSurfaceAction sumAction = new oSurfaceAction();
		// Finds the action records whose recId identifies divide, lookup (actionType 1) and sum
		// (actionType 6) in field.action. If several match, the last one wins. If none does, the
		// blank defaults stay and their recId is what fields are compared to.
		foreach (oSurfaceAction surfaceAct in xData.GetTypedCollection("recId", typeof(oSurfaceAction), "", "pal_", false))
		{
			if (surfaceAct.actionType == 1)
			{
				if (surfaceAct.action == "Divide")
				{
					divideAction = surfaceAct;
				}
				else if (surfaceAct.action == "Lookup")
				{
					lookUpAction = surfaceAct;
				}
			}
			else if (surfaceAct.actionType == 6)
			{
				if (surfaceAct.action == "Sum")
				{
					sumAction = surfaceAct;
				}
			}
		}
		// These locals gather the values passed to SendRegistrationEmail once every field has been
		// read.
		string patientNumber = "";
		string surName = "";
		string patientMail = "";
		string registrationNumber = "";
		string mobileNumber = "";
		string registrationDate = "";
		// Keeps the EmailSent field's record so its stored flag can be set from the email result
		// after the loop.
		oSurfaceFieldData emailSentData = null;
		foreach (oSurfaceField field in fields)
		{
			// A fresh record is used when the field has no stored row. Otherwise the first stored
			// row replaces it, so the save updates the existing data.
			oSurfaceFieldData sfd = new oSurfaceFieldData();
			// evalSubset is reused for every field, so it is emptied before this field's rows are
			// copied in.
			evalSubset.Clear();
			evalData.AsEnumerable().Where((DataRow d) => Convert.ToInt32(d["surfaceFieldID"]) == field.recId).CopyToDataTable(evalSubset, LoadOption.OverwriteChanges);
			foreach (oSurfaceFieldData sfdTemp in utils.ConvertDataTableToList(evalSubset, typeof(oSurfaceFieldData)))
			{
				sfd = sfdTemp;
				break;
			}
			// The ids are set in both cases so that a new record is linked to this field and item.
			sfd.surfaceFieldID = field.recId;
			sfd.surfaceId = surfaceItem.surfaceId;
			sfd.surfaceItemId = surfaceItem.recId;
			// Labels, headings and inactive fields skip reading a control, but their record is
			// still added at the end of the loop.
			if (!(field.surfaceFieldTypeId == (int)pNums.FieldType.FieldType_Label || field.surfaceFieldTypeId == (int)pNums.FieldType.FieldType_Heading) && field.isActive)
			{
				switch ((pNums.FieldType)Enum.ToObject(typeof(pNums.FieldType), field.surfaceFieldTypeId))
				{
					// These types read no control here, so their record keeps whatever the stored
					// row held.
					case pNums.FieldType.FieldType_Time:
					case pNums.FieldType.FieldType_DateTimeHour:
					case pNums.FieldType.FieldType_DateTimeHourMinute:
					case pNums.FieldType.FieldType_DateTime:
					case pNums.FieldType.FieldType_DateRange:
					case pNums.FieldType.FieldType_DateTimeRange:
					case pNums.FieldType.FieldType_DateTimeHourRange:
					case pNums.FieldType.FieldType_DateTimeHourMinuteRange:
					case pNums.FieldType.FieldType_TimeRange:
					case pNums.FieldType.FieldType_SignedFloat:
					case pNums.FieldType.FieldType_SignedInt:
					case pNums.FieldType.FieldType_UnsignedFloat:
					case pNums.FieldType.FieldType_UnsignedInt:
						break;
					case pNums.FieldType.FieldType_ShortText:
						{
							// The control ID is the field's surfaceFieldName. A missing control
							// leaves the record unchanged.
							TextBox txt = (TextBox)this.pnlSurfaceForm.FindControl(field.surfaceFieldName);
							if (txt != null)
							{
								if (field.isUnique)
								{
									string tempVal = txt.Text;
									// A duplicate ends the whole save with false, so no field data
									// for the item is written.
									if (IsDuplicate(sfd.surfaceItemId, field, tempVal, false))
									{
										return false;
									}
								}
								sfd.surfaceFieldValueChar = txt.Text;
								// Specific patient-detail field names are captured for the
								// registration email.
								if (field.surfaceFieldName == "PatientInformation_PatientDetails_FirstNames")
								{
									patientNumber = txt.Text;
								}
								if (field.surfaceFieldName == "PatientInformation_PatientDetails_Surname")
								{
									surName = txt.Text;
								}
								if (field.surfaceFieldName == "PatientInformation_PatientDetails_EmailAddress")
								{
									patientMail = txt.Text;
								}
								if (field.surfaceFieldName == "PatientInformation_PatientDetails_MobileNumber")
								{
									mobileNumber = txt.Text;
								}
							}
						}
						break;
					case pNums.FieldType.FieldType_Integer:
						{
							TextBox txt2 = (TextBox)this.pnlSurfaceForm.FindControl(field.surfaceFieldName);
							if (txt2 == null)
							{
								break;
							}
							// The ParentSurfaceItemId field is not read from its text box. It
							// takes this control's ParentSurfaceItemId property.
							if (field.surfaceFieldName != "ParentSurfaceItemId")
							{
								// Sum: actionValue holds the surface id to aggregate over and
								// actionSource the field to sum. The decimal total is truncated
								// toward zero, so 12.9 gives 12 and -3.7 gives -3. A total outside
								// the int range fails the parse and is stored as 0.
								if (field.actionType == 6 && field.action == sumAction.recId)
								{
									int surfaceId = 0;
									// A non-numeric actionValue leaves the record as loaded.
									if (!int.TryParse(field.actionValue, out surfaceId))
									{
										break;
									}
									decimal aggregateSum = xData.GetSurfaceAggregationSum(surfaceId, field.actionSource, surfaceItem.recId);
									int sumValue = 0;
									if (!int.TryParse(Math.Truncate(aggregateSum).ToString(), out sumValue))
									{
										sumValue = 0;
									}
									sfd.surfaceFieldValueNum = sumValue;
									break;
								}
								if (field.isUnique)
								{
									string tempVal2 = txt2.Text;
									if (IsDuplicate(sfd.surfaceItemId, field, tempVal2, true))
									{
										return false;
									}
								}
								int num = 0;
								// Text that does not parse as an int is stored as 0.
								int.TryParse(txt2.Text, out num);
								sfd.surfaceFieldValueNum = num;
								// A controlled field advances its stored counter by one, not to
								// the entered number. With controlledValue "5" and 9 entered it
								// becomes "6", and the field definition is saved at once.
								if (field.isControlled && num > Convert.ToInt32(field.controlledValue))
								{
									int controlledValue = 0;
									int.TryParse(field.controlledValue, out controlledValue);
									controlledValue++;
									field.controlledValue = controlledValue.ToString();
									xData.UpdateTyped("recId", field.recId.ToString(), typeof(oSurfaceField), field, "pal_", false);
								}
								if (field.surfaceFieldName == "PatientInformation_PatientDetails_PatientNumber")
								{
									registrationNumber = num.ToString();
								}
							}
							else if (field.surfaceFieldName == "ParentSurfaceItemId")
							{
								sfd.surfaceFieldValueNum = ParentSurfaceItemId;
							}
							break;
						}
					case pNums.FieldType.FieldType_Decimal:
						{
							TextBox txt3 = (TextBox)this.pnlSurfaceForm.FindControl(field.surfaceFieldName);
							if (txt3 == null)
							{
								break;
							}
							// The decimal sum keeps the full aggregate, unlike the Integer case,
							// which truncates it.
							if (field.actionType == 6 && field.action == sumAction.recId)
							{
								int surfaceId2 = 0;
								if (!int.TryParse(field.actionValue, out surfaceId2))
								{
									break;
								}
								sfd.surfaceFieldValueDecimal = xData.GetSurfaceAggregationSum(surfaceId2, field.actionSource, surfaceItem.recId);
								break;
							}
							// Divide: the dividend comes from the field whose recId equals
							// actionSource, and the divisor from the field whose recId is
							// actionValue parsed as an int. Only ShortText, Integer and Decimal
							// sources are read.
							if (field.actionType == 1 && field.action == divideAction.recId)
							{
								decimal? Divideend = null;
								decimal? Divisor = null;
								foreach (oSurfaceField calcField in fields)
								{
									int actionSource = 0;
									// The parse result is the same on every pass. It stays 0 when
									// actionValue is not numeric, and then no divisor is found.
									int.TryParse(field.actionValue, out actionSource);
									decimal temp5 = default(decimal);
									// The dividend test runs first, so a field matching both ids
									// is used only as the dividend.
									if (calcField.recId == field.actionSource)
									{
										switch ((pNums.FieldType)Enum.ToObject(typeof(pNums.FieldType), calcField.surfaceFieldTypeId))
										{
											case pNums.FieldType.FieldType_ShortText:
												{
													TextBox txtTemp3 = (TextBox)this.pnlSurfaceForm.FindControl(calcField.surfaceFieldName);
													if (txtTemp3 != null && decimal.TryParse(txtTemp3.Text, out temp5))
													{
														Divideend = temp5;
													}
													break;
												}
											case pNums.FieldType.FieldType_Integer:
											case pNums.FieldType.FieldType_Decimal:
												{
													TextBox txtTemp4 = (TextBox)this.pnlSurfaceForm.FindControl(calcField.surfaceFieldName);
													if (txtTemp4 != null && decimal.TryParse(txtTemp4.Text, out temp5))
													{
														Divideend = temp5;
													}
													break;
												}
										}
									}
									else if (actionSource > 0 && calcField.recId == actionSource)
									{
										switch ((pNums.FieldType)Enum.ToObject(typeof(pNums.FieldType), calcField.surfaceFieldTypeId))
										{
											case pNums.FieldType.FieldType_ShortText:
												{
													TextBox txtTemp = (TextBox)this.pnlSurfaceForm.FindControl(calcField.surfaceFieldName);
													if (txtTemp != null && decimal.TryParse(txtTemp.Text, out temp5))
													{
														Divisor = temp5;
													}
													break;
												}
											case pNums.FieldType.FieldType_Integer:
											case pNums.FieldType.FieldType_Decimal:
												{
													TextBox txtTemp2 = (TextBox)this.pnlSurfaceForm.FindControl(calcField.surfaceFieldName);
													if (txtTemp2 != null && decimal.TryParse(txtTemp2.Text, out temp5))
													{
														Divisor = temp5;
													}
													break;
												}
										}
									}
								}
								// A missing operand or a zero divisor stores 0. With 10 and 4 the
								// stored value is 2.5.
								if (Divideend.HasValue && Divisor.HasValue && (Divisor ?? 0m) != 0m)
								{
									sfd.surfaceFieldValueDecimal = Divideend.Value / Divisor.Value;
								}
								else
								{
									sfd.surfaceFieldValueDecimal = decimal.Zero;
								}
								break;
							}
							decimal tempVal3 = default(decimal);
							// Unparsable decimal text is stored as 0.
							decimal.TryParse(txt3.Text, out tempVal3);
							sfd.surfaceFieldValueDecimal = tempVal3;
							break;
						}
					case pNums.FieldType.FieldType_DropDown:
						{
							DropDownList ddl = (DropDownList)this.pnlSurfaceForm.FindControl(field.surfaceFieldName);
							if (ddl != null)
							{
								// When the field has a relational object (non-empty and not "0"),
								// the selected value is stored as text. Otherwise it is stored as
								// a numeric lookup id, with an optional reason text box named
								// "reason" plus the field name.
								if (field.relationalObject.Length > 0 && field.relationalObject != "0")
								{
									sfd.surfaceFieldValueChar = ddl.SelectedValue.ToString();
									break;
								}
								int tempVal4 = 0;
								int.TryParse(ddl.SelectedValue, out tempVal4);
								sfd.surfaceFieldLookupID = tempVal4;
								TextBox txtTemp5 = (TextBox)this.pnlSurfaceForm.FindControl("reason" + field.surfaceFieldName);
								if (txtTemp5 != null)
								{
									sfd.surfaceFieldValueChar = txtTemp5.Text;
								}
							}
							break;
						}
					case pNums.FieldType.FieldType_MultipleSelect:
						{
							// Selected item values are joined with commas, for example "3,7". No
							// selection gives an empty string.
							ListBox lbl = (ListBox)this.pnlSurfaceForm.FindControl(field.surfaceFieldName);
							if (lbl != null)
							{
								string selectedValues = string.Empty;
								foreach (ListItem item in lbl.Items)
								{
									if (item.Selected)
									{
										if (selectedValues == string.Empty)
										{
											selectedValues = item.Value.ToString();
										}
										else
										{
											selectedValues += "," + item.Value;
										}
									}
								}
								sfd.surfaceFieldValueChar = selectedValues;
							}
							break;
						}
					case pNums.FieldType.FieldType_Date:
						{
							TextBox txt4 = (TextBox)this.pnlSurfaceForm.FindControl(field.surfaceFieldName);
							if (txt4 != null)
							{
								// Empty date text leaves surfaceFieldValueDate as it was loaded.
								if (txt4.Text != string.Empty)
								{
									sfd.surfaceFieldValueDate = utils.formatStringToDate(txt4.Text);
								}
								if (field.surfaceFieldName == "PatientInformation_PatientDetails_RegistrationDate")
								{
									registrationDate = txt4.Text;
								}
							}
							break;
						}
					case pNums.FieldType.FieldType_YesNo:
						{
							RadioButtonList rbl = (RadioButtonList)this.pnlSurfaceForm.FindControl(field.surfaceFieldName);
							if (rbl != null)
							{
								int tempLookup = 0;
								int.TryParse(rbl.SelectedValue, out tempLookup);
								sfd.surfaceFieldLookupID = tempLookup;
								TextBox txtTemp6 = (TextBox)this.pnlSurfaceForm.FindControl("reason" + field.surfaceFieldName);
								if (txtTemp6 != null)
								{
									sfd.surfaceFieldValueChar = txtTemp6.Text;
								}
							}
							break;
						}
					case pNums.FieldType.FieldType_Boolean:
						{
							CheckBox cb = (CheckBox)this.pnlSurfaceForm.FindControl(field.surfaceFieldName);
							if (cb != null)
							{
								// The EmailSent checkbox state goes into mailSent, which decides
								// below whether the email is sent. The record reference is kept so
								// the final result can be written back.
								if (field.surfaceFieldName == "PatientInformation_PatientDetails_EmailSent")
								{
									mailSent = cb.Checked;
									emailSentData = sfd;
								}
								sfd.surfaceFieldValueBool = cb.Checked;
							}
							break;
						}
					case pNums.FieldType.FieldType_LongText:
						{
							TextBox txtLong = (TextBox)this.pnlSurfaceForm.FindControl(field.surfaceFieldName);
							if (txtLong != null)
							{
								sfd.surfaceFieldValueChar = txtLong.Text;
							}
							break;
						}
					case pNums.FieldType.FieldType_LookUp:
						{
							TextBox txt5 = (TextBox)this.pnlSurfaceForm.FindControl(field.surfaceFieldName);
							if (txt5 != null)
							{
								// For LookUp fields, the divide result is written back into the
								// text box, formatted, and not into the record. The record keeps
								// its loaded value.
								if (field.actionType == 1 && field.action == divideAction.recId)
								{
									decimal? lookupDivideend = null;
									decimal? lookupDivisor = null;
									foreach (oSurfaceField calcField3 in fields)
									{
										int lookupActionSource = 0;
										int.TryParse(field.actionValue, out lookupActionSource);
										decimal temp6 = default(decimal);
										if (calcField3.recId == field.actionSource)
										{
											switch ((pNums.FieldType)Enum.ToObject(typeof(pNums.FieldType), calcField3.surfaceFieldTypeId))
											{
												case pNums.FieldType.FieldType_ShortText:
													{
														TextBox txtTemp7 = (TextBox)this.pnlSurfaceForm.FindControl(calcField3.surfaceFieldName);
														if (txtTemp7 != null && decimal.TryParse(txtTemp7.Text, out temp6))
														{
															lookupDivideend = temp6;
														}
														break;
													}
												case pNums.FieldType.FieldType_Integer:
												case pNums.FieldType.FieldType_Decimal:
													{
														TextBox txtTemp8 = (TextBox)this.pnlSurfaceForm.FindControl(calcField3.surfaceFieldName);
														if (txtTemp8 != null && decimal.TryParse(txtTemp8.Text, out temp6))
														{
															lookupDivideend = temp6;
														}
														break;
													}
											}
										}
										else if (lookupActionSource > 0 && calcField3.recId == lookupActionSource)
										{
											switch ((pNums.FieldType)Enum.ToObject(typeof(pNums.FieldType), calcField3.surfaceFieldTypeId))
											{
												case pNums.FieldType.FieldType_ShortText:
													{
														TextBox txtTemp9 = (TextBox)this.pnlSurfaceForm.FindControl(calcField3.surfaceFieldName);
														if (txtTemp9 != null && decimal.TryParse(txtTemp9.Text, out temp6))
														{
															lookupDivisor = temp6;
														}
														break;
													}
												case pNums.FieldType.FieldType_Integer:
												case pNums.FieldType.FieldType_Decimal:
													{
														TextBox txtTemp10 = (TextBox)this.pnlSurfaceForm.FindControl(calcField3.surfaceFieldName);
														if (txtTemp10 != null && decimal.TryParse(txtTemp10.Text, out temp6))
														{
															lookupDivisor = temp6;
														}
														break;
													}
											}
										}
									}
									if (lookupDivideend.HasValue && lookupDivisor.HasValue && (lookupDivisor ?? 0m) != 0m)
									{
										txt5.Text = utils.returnFormattedDecimal((lookupDivideend.Value / lookupDivisor.Value).ToString(), false);
									}
									else
									{
										txt5.Text = "";
									}
								}
								else if (field.actionType == 1 && field.action == lookUpAction.recId)
								{
									decimal actionValue = default(decimal);
									bool actionFound = false;
									foreach (oSurfaceField calcField2 in fields)
									{
										if (calcField2.recId == field.actionSource)
										{
											TextBox calcSource = (TextBox)this.pnlSurfaceForm.FindControl(calcField2.surfaceFieldName);
											if (calcSource == null)
											{
												break;
											}
											actionFound = decimal.TryParse(calcSource.Text, out actionValue);
											break;
										}
									}
									if (actionFound)
									{
										// The CalculateLookup result is stored as text.
										sfd.surfaceFieldValueChar = CalculateLookup(field, actionValue);
									}
								}
								else if (field.actionType == 6 && field.action == sumAction.recId)
								{
									int surfaceId3 = 0;
									if (!int.TryParse(field.actionValue, out surfaceId3))
									{
										break;
									}
									sfd.surfaceFieldValueDecimal = xData.GetSurfaceAggregationSum(surfaceId3, field.actionSource, surfaceItem.recId);
								}
								else
								{
									decimal tempVal5 = default(decimal);
									if (decimal.TryParse(txt5.Text, out tempVal5))
									{
										sfd.surfaceFieldValueDecimal = tempVal5;
									}
									else
									{
										sfd.surfaceFieldValueChar = txt5.Text;
									}
								}
							}
							break;
						}
					// The address is built from up to six text boxes named field name plus 1 to 6.
					// Each present part adds "~n~text~|~" and each absent one adds just "~|~". An
					// empty part 5 becomes "South Africa", and part 6 gets no trailing separator.
					case pNums.FieldType.FieldType_MultiAddress:
						{
							TextBox txtAdr1 = (TextBox)this.pnlSurfaceForm.FindControl(field.surfaceFieldName + "1");
							TextBox txtAdr2 = (TextBox)this.pnlSurfaceForm.FindControl(field.surfaceFieldName + "2");
							TextBox txtAdr3 = (TextBox)this.pnlSurfaceForm.FindControl(field.surfaceFieldName + "3");
							TextBox txtAdr4 = (TextBox)this.pnlSurfaceForm.FindControl(field.surfaceFieldName + "4");
							TextBox txtAdr5 = (TextBox)this.pnlSurfaceForm.FindControl(field.surfaceFieldName + "5");
							TextBox txtAdr6 = (TextBox)this.pnlSurfaceForm.FindControl(field.surfaceFieldName + "6");
							string addressStr = string.Empty;
							if (txtAdr1 != null)
							{
								addressStr = addressStr + "~1~" + txtAdr1.Text + "~|~";
							}
							else
							{
								addressStr += "~|~";
							}
							if (txtAdr2 != null)
							{
								addressStr = addressStr + "~2~" + txtAdr2.Text + "~|~";
							}
							else
							{
								addressStr += "~|~";
							}
							if (txtAdr3 != null)
							{
								addressStr = addressStr + "~3~" + txtAdr3.Text + "~|~";
							}
							else
							{
								addressStr += "~|~";
							}
							if (txtAdr4 != null)
							{
								addressStr = addressStr + "~4~" + txtAdr4.Text + "~|~";
							}
							else
							{
								addressStr += "~|~";
							}
							if (txtAdr5 != null)
							{
								if (txtAdr5.Text == string.Empty)
								{
									addressStr += "~5~South Africa~|~";
								}
								else
								{
									addressStr = addressStr + "~5~" + txtAdr5.Text + "~|~";
								}
							}
							else
							{
								addressStr += "~|~";
							}
							if (txtAdr6 != null)
							{
								addressStr = addressStr + "~6~" + txtAdr6.Text;
							}
							// When box 6 is absent the string ends in "~|~" and that final
							// separator is cut, so "~1~A~|~~|~" becomes "~1~A~|~".
							if (addressStr.Substring(addressStr.Length - 3).Equals("~|~") && addressStr.Length > 4)
							{
								addressStr = addressStr.Substring(0, addressStr.Length - 3);
							}
							sfd.surfaceFieldValueChar = addressStr;
							break;
						}
					case pNums.FieldType.FieldType_CheckBoxList:
						// In the alternate view each selected CheckBoxList value is followed by
						// "~R~~|~", for example "4~R~~|~9~R~~|~".
						if (field.alternateView)
						{
							CheckBoxList cbl = (CheckBoxList)this.pnlSurfaceForm.FindControl(field.surfaceFieldName);
							if (cbl != null)
							{
								string selectedValues2 = "";
								foreach (ListItem item2 in cbl.Items)
								{
									if (item2.Selected)
									{
										selectedValues2 = selectedValues2 + item2.Value.ToString() + "~R~~|~";
									}
								}
								sfd.surfaceFieldValueChar = selectedValues2;
							}
						}
						else
						{
							// Otherwise the panel holds separate checkboxes. GetType is compared
							// exactly, so only plain CheckBox controls count.
							Panel cblPanel = (Panel)this.pnlSurfaceForm.FindControl(field.surfaceFieldName);
							if (cblPanel != null)
							{
								string selectedValues3 = "";
								foreach (Control item3 in cblPanel.Controls)
								{
									if (item3.GetType() != typeof(CheckBox))
									{
										continue;
									}
									CheckBox cb2 = (CheckBox)item3;
									if (cb2.Checked)
									{
										string lkpId = "";
										string txtVal = "";
										// The lookup id is the ID text after the last underscore,
										// and a sibling text box with the checkbox ID plus "Text"
										// supplies the extra value. A checked "chk_12" with text
										// "note" adds "12~R~note~|~".
										if (cb2.ID.LastIndexOf("_") > 0)
										{
											lkpId = cb2.ID.Substring(cb2.ID.LastIndexOf("_") + 1);
											TextBox txtStr = (TextBox)cb2.Parent.FindControl(cb2.ID + "Text");
											if (txtStr != null)
											{
												txtVal += txtStr.Text;
											}
										}
										selectedValues3 = selectedValues3 + lkpId + "~R~" + txtVal + "~|~";
									}
									else
									{
										// An unchecked box still adds "~R~~|~", so each checkbox
										// keeps its position in the stored string.
										selectedValues3 += "~R~~|~";
									}
								}
								sfd.surfaceFieldValueChar = selectedValues3;
							}
						}
						break;
				}
			}
			dataElements.Add(sfd);
		}

		// The registration email is attempted only for a logged-in user of userType 1, and only
		// when mailSent is false. Its result then replaces mailSent.
		if (utils.verifySession("user"))
		{
			oUser myUser = (oUser)this.Session["user"];
			if (myUser.userType == 1)
			{
				if (!mailSent)
				{
					mailSent = SendRegistrationEmail(patientNumber, surName, patientMail, registrationNumber, mobileNumber, registrationDate);
				}
			}
		}
		// the EmailSent field stores whether the registration email has gone out
		if (emailSentData != null) emailSentData.surfaceFieldValueBool = mailSent;
		foreach (oSurfaceFieldData sdf in dataElements)
		{
			sdf.surfaceItemId = surfaceItem.recId;
		}
		// All records, including those of skipped fields, are saved in one call.
		xData.SaveTypedCollection("recId", typeof(oSurfaceFieldData), dataElements, "pal_", false);
		return true;
	}

	/// <summary>
	/// Shows the child surface for ChildAppItem in the parent page. It does nothing when
	/// ChildAppItem is null.
	/// </summary>
	private void PersistChildApp()
	{
		try
		{
			if (ChildAppItem != null)
			{
				foreach (oSurface s in xData.GetTypedByCriteriaSpecific("recId", typeof(oSurface), "recId", ChildAppItem.surfaceId.ToString(), "", "pal_", false))
				{
					// LoadControl needs the .ascx on disk, so the file is generated from the
					// surface definition first when it is absent.
					if (!File.Exists(Server.MapPath(surfacePath + s.name + ".ascx")))
					{
						BuildControl(s);
					}
					ISurfaceBase childSurface = (ISurfaceBase)LoadControl(surfacePath + s.name + ".ascx");
					// Appending the child item's recId to the surface name gives each child
					// control instance its own ID.
					childSurface.ID = s.name + ChildAppItem.recId;
					childSurface.SurfaceApp = s;
					// Links the child to this control's item and surface and passes on the clone,
					// view and child flags.
					childSurface.ParentSurfaceItemId = SurfaceAppItemId;
					childSurface.ParentSurfaceId = SurfaceApp.recId;
					childSurface.SurfaceAppItem = ChildAppItem;
					childSurface.SurfaceAppItemId = ChildAppItem.recId;
					childSurface.IsClone = ChildIsClone;
					childSurface.IsChildSurface = true;
					// Hides the child's own pnlSurfaceFieldModal panel when it has one.
					Panel pnlField = (Panel)childSurface.FindControl("pnlSurfaceFieldModal");
					if (pnlField != null)
					{
						pnlField.Visible = false;
					}
					string isSub = string.Empty;
					// When this control is itself a child, the grandchild goes into the "Sub"
					// placeholder, label and update panel instead.
					if (IsChildSurface)
					{
						isSub = "Sub";
						childSurface.IsSubChildSurface = true;
					}
					// The placeholder, title label and update panel are looked up in the parent.
					// Without the placeholder nothing is shown.
					if (Parent.FindControl("plcChildApp" + isSub) is PlaceHolder plcChildApp)
					{
						Label lblChildAppTitle = Parent.FindControl("lblChildAppTitle" + isSub) as Label;
						UpdatePanel pnlChildApp = Parent.FindControl("upChildApp" + isSub) as UpdatePanel;
						// The placeholder is cleared so that only one child surface is shown.
						plcChildApp.Controls.Clear();
						plcChildApp.Controls.Add(childSurface);
						lblChildAppTitle.Text = s.surface;
						// ReloadControl runs after the child has been added to the control tree.
						childSurface.ReloadControl(ChildAppItem, ChildIsView, ChildIsNew, isChild: true);
						// Refreshes the child's UpdatePanel, then rebinds the child grid for this
						// surface.
						pnlChildApp.Update();
						BindChildGrid(s);
					}
				}
			}
		}
		catch (Exception ex)
		{
			// Any failure is logged with the session user, and the response is redirected to
			// /error without ending the current response.
			exception.HandleException("surface:", MethodBase.GetCurrentMethod().Name, ex, Session["user"]);
			Response.Redirect("/error", endResponse: false);
		}
	}
}
