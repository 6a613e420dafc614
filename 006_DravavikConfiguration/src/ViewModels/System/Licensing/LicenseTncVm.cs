/*
 * Supplies the license agreement text for a terms view. The constructor loads the full text into
 * TncData once. CopyToClipboardCommand puts the current TncData on the system clipboard. OkCommand
 * is left for the owner to assign.
 */
using Prism.Commands;
using Dravavik.Common.UI.ViewModels;
using System.Windows;
using System.Windows.Input;

namespace Dravavik.Configuration.ViewModels.SystemSettings.Licensing
{
	public class LicenseTncVm : LocaleVm
	{
		/// <summary>
		/// Replacing TncData through its setter changes both the bound text and what the copy
		/// command copies, since both read this field.
		/// </summary>
		private string _tncData;
		/// <summary>
		/// Holds the command so that every read of CopyToClipboardCommand returns the same
		/// instance.
		/// </summary>
		private ICommand _copyToClipboardCommand;

		public LicenseTncVm()
		{
			// The literal is verbatim: each doubled quote stands for one quote mark, and the line
			// breaks, tabs and leading spaces inside it are part of the value. Re-indenting this
			// source therefore changes the text that is shown and copied. The value opens and ends
			// with whitespace lines, and each section is a heading line followed by a tab-indented
			// paragraph.
			TncData = @"
        	
	Valnebex Industries, Inc. End-user Software License Agreement and Upgrade Protection Plan Terms of Use
	This End-user License Agreement (EULA) is a legally binding agreement between you (either an individual or a single legal entity) and Valnebex Industries, Inc. and subsidiaries (""Valnebex"") for its video management software marketed under the trade name Dravavik, which may include associated software and hardware components, media, printed materials, and online or electronic documentation (""Software Product""). If you have purchased the Software Product as part of a computer or server system delivered by Valnebex, all hardware and software components of such system shall for the purposes of this EULA be considered being parts of the Software Product, except however for any third party software or hardware component which is covered by a separate third party license agreement included in the system documentation or otherwise incorporated in the system. By installing, copying, or otherwise using the Software Product, you agree to be bound by the terms of this EULA. If you do not agree to the terms of this EULA, do not install or use the Software Product and promptly contact Valnebex for instructions on how to return the Software Product(s) in accordance with Valnebex’s return policies. This return policy does not apply if you or your representative, including your Valnebex reseller (on your behalf) have accepted this EULA prior to, or as part of, your purchase of the Software Product. The Software Product is protected by copyright laws and international copyright treaties, as well as other intellectual property laws and treaties. Note that all software parts of Software Product are licensed to you, not sold. A worldwide nonexclusive license to use, install and access the Software Product is granted directly to the End User and its Affiliates by Valnebex.

    Acceptance of Unattended Remote Updating
	The system administrator of your organization may today or in the future be using a tool or operating system method enabling remote and unattended updating or installation of Software Products on your computer.. In this event, you may not be prompted to accept a EULA for the new Software Product. By accepting the present EULA you assign your right to accept EULAs of future Software Product updates to your system administrator on your behalf.
	
    Copyright
	All title, including but not limited to copyrights, in and to the Software Product and any copies thereof are owned by Valnebex. All rights not expressly granted are reserved by Valnebex.
	
    Infringement of Third Party Rights
	Valnebex shall be liable for ensuring that the Software Product does not infringe any third party's intellectual property rights, however, in respect of patents, only (a) patents granted and published in the United States of America or the European Union on the date of your purchase, and (b) only if the Software Product is infringing as a standalone Software Product when not used with any other Software Product(s) or technology. In the event of any action against you in which such infringement is alleged, you shall give Valnebex prompt notice thereof. Valnebex shall thereafter assume the case and all of its legal costs incidental to the case. Valnebex shall have irrevocable power of attorney to conduct litigation on its own behalf or to negotiate for settlement of the alleged infringement with you as the user. Valnebex shall be entitled, at Valnebex's discretion, to either obtain the continued right for you to use the Software Product or bring the infringement to an end by modifying or replacing the Software Product by another Software Product which possesses substantially the same functionalities as the Software Product, or – if none of these remedies may be achieved at a reasonable cost for Valnebex – to terminate this EULA with immediate effect. In the event of termination you shall have no further claims, to include but not limited to any right of compensation or indemnity, against Valnebex.
	
    Correction of Errors
	A defect or error in the Software Product shall be deemed material only if it has effect on the functionality of the Software Product as a whole or if it prevents the operation of the Software Product. If you, within 90 (ninety) days after purchase of the Software Product, document that a material defect or error in the Software Product exists, Valnebex shall, at its sole discretion, be obligated to (i) deliver a new copy of the Software Product without the material defect or error, (ii) remedy or correct the defect or error free of charge, or (iii) terminate this EULA and repay any license fee received against your return of all copies of the Software Product. The provisions of this paragraph constitute your sole remedies in the event of a defect or error in the Software Product.
	
    No Warranties
	Valnebex expressly disclaims any warranty for the Software Product. The Software Product and any related documentation is provided ""as is"" without warranty of any kind, either expressed or implied, including, without limitation, the implied warranties of merchantability or fitness for a particular purpose. The entire risk arising out of use or performance of the Software Product remains with you as the user. You are notified that the Software Product, when used with certain equipment or other software, may enable you to perform surveillance actions and data processing which are likely to be restricted by or contrary to applicable law, including without limitation data privacy and criminal law. The sole responsibility for verification of your use against compliance with applicable law lies with you as the user.
	
    Prohibited Use
	This license does not cover use of the Software Product for the purpose of, or in connection with, a violation of the human rights of any person as set out in the United Nations Universal Declaration of Human Rights. Any such use is prohibited and is a material breach of this EULA causing the whole license for the Software Product to lapse immediately without notice rendering any further use of the Software Product unlawful.
	
    Limitation of Liability
	The provisions of this paragraph are in effect to the maximum extent permitted by applicable law. In no event shall Valnebex or its suppliers be liable for any special, incidental, indirect, or consequential damages whatsoever (including, without limitation, damages for loss of business profits, business interruption, loss of business information, or any other pecuniary loss) nor for any Software Product liability (except for bodily injury) arising out of the use of or inability to use the Software Product or the provision of or failure to provide proper support, even if Valnebex has been advised of the possibility of such damages. Absent any willful misconduct or gross negligence, the entire liability of Valnebex and its suppliers shall be limited to the amount actually paid by you for the Software Product.
	
    Miscellaneous
	You (a) may make as many copies of the Software Product as may be necessary for backup and archival purposes, (b) may not distribute copies of the Software Product to third parties, (c) may not reverse engineer, decompile, or disassemble any of the Software Product's components. (d) may not grant any sublicense, lease or other right in the software Product to others, except for the limited right of allowing End User’s Affiliates to access its system, and (e) may permanently transfer all of your rights for this Software Product, provided the recipient agrees to the terms of this EULA.
	
    Termination
	Without prejudice to any other rights, Valnebex may terminate this EULA if you fail to comply with its terms and conditions. In such event you must immediately cease using the Software Product and destroy all copies of it.
	
    Severability
	If a court or government body of competent jurisdiction determines that any provision of this EULA is invalid, not enforceable or enforceable only if limited in scope, this present EULA shall continue in full force and effect with such provisions stricken or so limited.
	
    Entire Agreement
	This EULA constitute the parties' entire and complete agreement relating to the subject matter hereof and all written and oral undertakings and pledges which may have preceded this EULA, all implied warranties, rules of common law or ordinary rules of law not restated herein, are hereby excluded from effect between the parties.
	
    Governing Law
	This EULA and the contract between you and Valnebex are governed by the laws of New York and each party irrevocably submits to the exclusive jurisdiction of the local courts of New York State, USA.
	
    VALNEBEX Software Upgrade Protection Plans - Terms of Use
	In the event the End-user purchases a Valnebex software Upgrade Protection Plan (UPP), either with the purchase of the license of the Software Product or subsequently, the End-user agrees to be bound by the following:
	
    Maintenance and Support Services
	During the period set out in the Valnebex UPP Certificate issued upon its activation date, Valnebex undertakes to provide to the End-User licensed Software Products developed by Valnebex to the End-User on an if and when available basis, which will include any related updates or upgrades.
	
    Warranty & Liability
	All applicable provisions of your End-user Software License Agreement will apply to Valnebex’s software UPP’s.
	
    Term
	The UPP period will begin upon activation of the systems referred to in the UPP Certificate and will terminate at the expiry of the period set out in the said certificate.

        ";
		}

		public string TncData
		{
			get => _tncData;
			set => SetProperty(ref _tncData, value, nameof(TncData));
		}

		/// <summary>
		/// Not assigned here; the owner sets it to decide what happens when the view is confirmed.
		/// </summary>
		public ICommand OkCommand
		{
			get; set;
		}

		/// <summary>
		/// Built on first access and then reused. The delegate is given no can-execute check, so
		/// the command is always enabled.
		/// </summary>
		public ICommand CopyToClipboardCommand => _copyToClipboardCommand ??= new DelegateCommand(CopyActivationKeyToClipboard);

		/// <summary>
		/// Copies the whole of TncData as it stands at the moment of the call, including its
		/// leading and trailing whitespace.
		/// </summary>
		private void CopyActivationKeyToClipboard()
		{
			// The WPF Clipboard is used; SetText replaces whatever text the clipboard held.
			Clipboard.SetText(TncData);
		}
	}
}
