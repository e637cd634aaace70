global using Asms2Property = ASMS2.BO.Property;
global using LabelSettings = ASMS2.BO.LabelSetting;
