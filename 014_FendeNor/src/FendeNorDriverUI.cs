/*
 * Defines Windows HRESULT status codes as an int-backed enum and keeps a sample job PrintTicket in
 * Print Schema XML as a string constant. Both types are plain data with no state or behaviour, so
 * nothing here depends on call order.
 */
using PrinterExtensionLib;
using System.Drawing;
using System.Drawing.Design;
using System.Linq.Expressions;
using System.Runtime.CompilerServices;
using System.Runtime.ExceptionServices;
using System.Runtime.Versioning;
using System.Runtime.InteropServices.ComTypes;
using System.Security.Principal;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;
using System.Windows.Forms.Integration;
using System.Windows.Markup;
using Microsoft.CSharp;

namespace FendeNor
{
    /// <summary>
    /// The underlying type is int, so failure codes, whose top bit is set, need unchecked casts
    /// that keep the 32-bit pattern and become the negative values noted beside them; success codes
    /// stay non-negative.
    /// </summary>
    enum HRESULT
    {
        S_OK = 0,
        /// <summary>
        /// Takes the next implicit value after S_OK, so it equals 1.
        /// </summary>
        S_FALSE,
        /// <summary>
        /// The top bit of 0x40001 is clear, so this success code fits in an int without a cast.
        /// </summary>
        S_PT_NO_CONFLICT = 0x40001, //262145
        /// <summary>
        /// Without unchecked the compiler rejects the constant, because 0x80040003 is larger than
        /// int.MaxValue and cannot convert to int at compile time.
        /// </summary>
        E_PRINTTICKET_FORMAT = unchecked((int)0x80040003), // -2147221501
        E_INVALIDARG = unchecked((int)0x80070057),         // -2147024809
        E_OUTOFMEMORY = unchecked((int)0x8007000E),        // -2147024882
        ERROR_NOT_FOUND = unchecked((int)0x80070490),      // -2147023728,
    }

    static class PrintTicketExample
    {
        /// <summary>
        /// A verbatim string with single-quoted attributes, so no quote needs escaping; the XML
        /// declaration starts right after the opening quote, but the indentation of later lines and
        /// the trailing whitespace are part of the value. Print Schema media sizes are in
        /// micrometres, so 210000 by 297000 is 210 mm by 297 mm, matching ISOA4. The ticket asks
        /// for one copy, colour, one-sided, uncollated, portrait output. It selects a text
        /// watermark whose text, colour, font size and angle are supplied as ParameterInit values,
        /// and sets the ns0000-namespace finishing features to None or False.
        /// </summary>
        public const string JobTicket =
        @"<?xml version='1.0' encoding='UTF-8'?>
        <psf:PrintTicket 
          xmlns:psf='http://schemas.microsoft.com/windows/2003/08/printing/printschemaframework' 
          xmlns:xsi='http://www.w3.org/2001/XMLSchema-instance' 
          xmlns:xsd='http://www.w3.org/2001/XMLSchema' version='1' 
          xmlns:ns0000='http://schemas.evritro.com/ipp/2019/07/printing' 
          xmlns:psk='http://schemas.microsoft.com/windows/2003/08/printing/printschemakeywords'>
          <psf:ParameterInit name='ns0000:PageDevmodeSnapshot'>
            <psf:Value xsi:type='xsd:string'>base64here==</psf:Value>
          </psf:ParameterInit>
          <psf:ParameterInit name='psk:JobCopiesAllDocuments'>
            <psf:Value xsi:type='xsd:integer'>1</psf:Value>
          </psf:ParameterInit>
          <psf:Feature name='psk:PageMediaSize'>
            <psf:Option name='psk:ISOA4'>
              <psf:ScoredProperty name='psk:MediaSizeWidth'>
                <psf:Value xsi:type='xsd:integer'>210000</psf:Value>
              </psf:ScoredProperty>
              <psf:ScoredProperty name='psk:MediaSizeHeight'>
                <psf:Value xsi:type='xsd:integer'>297000</psf:Value>
              </psf:ScoredProperty>
            </psf:Option>
          </psf:Feature>
          <psf:Feature name='psk:PageOutputColor'>
            <psf:Option name='psk:Color'/>
          </psf:Feature>
          <psf:Feature name='psk:JobDuplexAllDocumentsContiguously'>
            <psf:Option name='psk:OneSided'/>
          </psf:Feature>
          <psf:Feature name='psk:DocumentCollate'>
            <psf:Option name='psk:Uncollated'/>
          </psf:Feature>
          <psf:Feature name='ns0000:DocumentStapleLocation'>
            <psf:Option name='ns0000:None'/>
          </psf:Feature>
          <psf:Feature name='ns0000:DocumentFoldType'>
            <psf:Option name='ns0000:None'/>
          </psf:Feature>
          <psf:Feature name='ns0000:DocumentPunchMedia'>
            <psf:Option name='ns0000:None'/>
          </psf:Feature>
          <psf:Feature name='ns0000:DocumentBooklet'>
            <psf:Option name='ns0000:False'/>
          </psf:Feature>
          <psf:Feature name='psk:PageOrientation'>
            <psf:Option name='psk:Portrait'/>
          </psf:Feature>
          <psf:Feature name='psk:PageWatermark'>
            <psf:Option name='psk:Text'/>
          </psf:Feature>
          <psf:ParameterInit name='psk:PageWatermarkTextText'>
            <psf:Value xsi:type='xsd:string'>CONFIDENTIAL</psf:Value>
          </psf:ParameterInit>
          <psf:ParameterInit name='psk:PageWatermarkTextColor'>
            <psf:Value xsi:type='xsd:string'>#77FFDAB9</psf:Value>
          </psf:ParameterInit>
          <psf:ParameterInit name='psk:PageWatermarkTextFontSize'>
            <psf:Value xsi:type='xsd:integer'>96</psf:Value>
          </psf:ParameterInit>
          <psf:ParameterInit name='psk:PageWatermarkTextAngle'>
            <psf:Value xsi:type='xsd:integer'>300</psf:Value>
          </psf:ParameterInit>
        </psf:PrintTicket>
        ";
    }
}
