/*
 * Prints one label page to a named printer, with a set of text fields and an image. Main hands the
 * command-line arguments to print_label. print_label starts from built-in sample values and
 * replaces them from the arguments or, with no arguments, takes the root folder and printer name
 * from the Settings1 user settings. It then logs the new-price text, configures a PrintDocument
 * and registers a PrintPage handler that loads font files from the root folder, draws each enabled
 * field at its own position and draws the image at the barcode position.
 */
using System;
using System.Drawing;
using System.Drawing.Text;
using System.Drawing.Printing;
using System.IO;


namespace LabelPrinter
{
	class Program
	{
		static void Main(string[] args)
		{
			
			print_label(args);
		}
		/// <summary>
		/// All label state lives in locals that the PrintPage delegate captures, so the values set
		/// before Print is called are the ones drawn. Without arguments, only the sample text and
		/// positions below are printed.
		/// </summary>
		private static void print_label(string[] args)
		{
            
            string FullRoot = "";

            string paper_name_prefix = "";
            string printer_name = "";

            string store_name;
            string item_description;
            string item_price;
            string item_new_price;
            string price_parameters = "";
            string description_parameters = "";
            string store_name_parameters = "";
            string unit_size_parameters = "";
            string unit_color_parameters = "";
            string discount_parameters = "";
            string new_price_parameters = "";
            /**parameters*/
            /**barcode params*/
            float barcode_position_x = 0;
            float barcode_position_y = 50;
            /**store name*/

            string store_name_font_family = "BEBAS___.ttf";
            store_name = "Store Name";
            int store_name_x = 0;
            int store_name_y = 0;
            int store_name_font_size = 12;
            int store_name_enabled = 0;
            /**item_description*/
            string item_description_font_family = "Oswald-Light.ttf";
            int item_description_x = 0;
            int item_description_y = 20;
            int item_description_font_size = 9;
            int description_enabled = 1;
            item_description = "Item Description Item Description Item Description Item Description";
            /**item_price*/
            item_price = "Price: 10,000 L.L.";
            int item_price_x = 0;
            int item_price_y = 55;
            int item_price_font_size = 11;
            int price_enabled = 1;
            int item_discount_x = 0;
            double item_discount_value = 10;
            int item_discount_y = 75;
            int item_discount_font_size = 10;
            int discount_enabled = 1;
            string item_discount = "Discount: "+item_discount_value+" %";
            /*item_new_price*/
            item_new_price = "New Price: 5,000 L.L.";            
            int item_new_price_x = 0;
            int item_new_price_y = 90;
            int item_new_price_font_size = 11;

            /*unit_size*/
            string unit_size_font_family = "Oswald-Light.ttf";
            string unit_size = "SIZE: SMALL";
            int unit_size_x = 0;
            int unit_size_y = 0;
            int unit_size_font_size = 8;
            int unit_size_enabled = 0;
            /*unit color */
            string unit_color = "COLOR: RED";
            int unit_color_x = 0;
            int unit_color_y = 0;
            int unit_color_enabled = 1;


            // Number of copies requested from the printer. It stays 0 until one of the branches
            // below sets it.
            short Copies = 0;


            string barcode_path = FullRoot + "5054598263625.jpg";



            // Any argument at all selects this branch, which then reads indexes 0 through 13, so
            // fewer than 14 arguments throws IndexOutOfRangeException. args[0] is the root folder
            // and must end with a separator, because font and log paths are built by plain
            // concatenation.
            if (args.Length > 0)
			{
				FullRoot = args[0];
				paper_name_prefix = args[1];
				printer_name = args[2];
				store_name_parameters = args[3];
				description_parameters = args[4];
                price_parameters = args[5];
                discount_parameters = args[6];
                new_price_parameters = args[7];
                barcode_position_x = float.Parse(args[10]);
                barcode_position_y = float.Parse(args[11]);
                unit_size_parameters=args[12];
                unit_color_parameters=args[13];

                /*unit size*/
                string[] unit_size_parameters_array = unit_size_parameters.Split('#');

                unit_size =unit_size_parameters_array[4];
                unit_size_x = short.Parse(unit_size_parameters_array[1]);
                unit_size_y = short.Parse(unit_size_parameters_array[2]);
                unit_size_font_size = short.Parse(unit_size_parameters_array[3]);
                unit_size_enabled = short.Parse(unit_size_parameters_array[0]);

                /*color*/
                string[] unit_color_parameters_array = unit_color_parameters.Split('#');

                // The color field reads no font size; its text is drawn with the font built from
                // the unit size settings.
                unit_color = unit_color_parameters_array[4];
                unit_color_x = short.Parse(unit_color_parameters_array[1]);
                unit_color_y = short.Parse(unit_color_parameters_array[2]);
                unit_color_enabled = short.Parse(unit_color_parameters_array[0]);
                /*store name*/
                string[] store_name_params = store_name_parameters.Split('#');

                store_name = store_name_params[4];
                store_name_x = short.Parse(store_name_params[1]);
                store_name_y = short.Parse(store_name_params[2]);         
                store_name_font_size = short.Parse(store_name_params[3]);
                store_name_enabled = short.Parse(store_name_params[0]);
                

                /*item_description*/
                string[] item_description_params=description_parameters.Split('#');
                
                item_description = item_description_params[4];
                item_description_x = short.Parse(item_description_params[1]);
                item_description_y = short.Parse(item_description_params[2]);
                item_description_font_size = short.Parse(item_description_params[3]);
                description_enabled = short.Parse(item_description_params[0]);
                /*item_price*/
                string[] item_price_params = price_parameters.Split('#');
               
                item_price = item_price_params[4];
                item_price_x = short.Parse(item_price_params[1]);
                item_price_y = short.Parse(item_price_params[2]);
                item_price_font_size = short.Parse(item_price_params[3]);
                price_enabled = short.Parse(item_price_params[0]);
                /*discount params*/
                string[] discount_params = discount_parameters.Split('#');
                item_discount_x = short.Parse(discount_params[1]);
                item_discount_y =short.Parse( discount_params[2]);
                // Here [4] is a number, not text, parsed with the current culture, and the label
                // text is rebuilt from it, so "1#0#75#10#15" gives "Discount: 15 %".
                item_discount_value = double.Parse(discount_params[4]);
                item_discount_font_size = short.Parse(discount_params[3]);
                discount_enabled = short.Parse(discount_params[0]);
                item_discount = "Discount: " + item_discount_value + " %";
               
                /*item_new_price*/
                string[] item_new_price_params = new_price_parameters.Split('#');
                // The new price has no enabled flag of its own: [0] is not read, and the new price
                // is drawn only together with the discount.
                item_new_price_x = short.Parse(item_new_price_params[1]);
                item_new_price_y = short.Parse(item_new_price_params[2]);
                item_new_price = item_new_price_params[4];
                item_new_price_font_size = short.Parse(item_new_price_params[3]);

				// Copies and the image path come from args[8] and args[9], between the field
				// strings and the barcode coordinates in args[10] and args[11].
				Copies = short.Parse(args[8]);

				barcode_path = args[9];
			}
			else
			{
				// Root folder and printer name come from the user-scoped settings. The copy count
				// is fixed at 1, and the image is read relative to the working directory.
				FullRoot = Settings1.Default.path;
				paper_name_prefix = "4*2";
				printer_name = Settings1.Default.Printer_Name;
				barcode_path = "./5054598263625.jpg";
				Copies = 1;
			}
            // The new-price text is appended to log.txt before printing, so a missing or
            // unwritable root folder fails here, before anything reaches the printer.
            Log(item_new_price,FullRoot);
			PrintDocument p = new PrintDocument();
            // StandardPrintController sends the job without the progress dialog that PrintDocument
            // otherwise shows.
            PrintController printController = new StandardPrintController();
            p.PrintController = printController;
            p.DefaultPageSettings.PrinterSettings.Copies = Copies;
			p.DefaultPageSettings.Landscape = false;
            
            

			p.PrinterSettings.PrinterName = printer_name;

			// Every paper size whose name begins with the prefix is assigned in turn, so the last
			// match in the driver's list wins. If none matches, the printer's default paper stays;
			// an empty prefix matches every size.
			foreach (PaperSize ps in p.PrinterSettings.PaperSizes)
			{
				if (ps.PaperName.StartsWith(paper_name_prefix))
				{
					p.DefaultPageSettings.PaperSize = ps;
				}
			}
			p.PrintPage +=
				new PrintPageEventHandler(
				delegate(Object sender1, PrintPageEventArgs e1)
				{
                    // Fonts are loaded from files under the root folder on every page. Families[0]
                    // is the first family in each file, and a missing file makes AddFontFile
                    // throw.
                    PrivateFontCollection pfc = new PrivateFontCollection();
                    pfc.AddFontFile(FullRoot + store_name_font_family);
                    FontFamily[] ff = pfc.Families;

                    Font drawFont = new Font(ff[0], store_name_font_size);
                    PrivateFontCollection pfc1 = new PrivateFontCollection();
                    pfc1.AddFontFile(FullRoot + item_description_font_family);
                    FontFamily[] ff1 = pfc1.Families;
                    Font itemFont = new Font(ff1[0], item_description_font_size);
                    PrivateFontCollection pfc4 = new PrivateFontCollection();
                    pfc4.AddFontFile(FullRoot + unit_size_font_family);
                    FontFamily[] ff4 = pfc4.Families;
                    // Size and color texts share this font, built from the description font family
                    // and the unit size font size.
                    Font unitFont = new Font(ff1[0], unit_size_font_size);
                    Font priceFont = null;
                    // With an active discount the old price is struck through. A discount value of
                    // 0 or less leaves it plain, as does a disabled discount.
                    if (discount_enabled == 1 && item_discount_value > 0)
                    {
                         priceFont = new Font(ff1[0], item_price_font_size, FontStyle.Strikeout);
                    }
                    else { 
                          priceFont = new Font(ff1[0], item_price_font_size);
                    }
                     Font discountFont = new Font(ff1[0], item_discount_font_size);
                    
                     Font itemNewPriceFont = new Font(ff1[0], item_new_price_font_size);
                    // Each field is drawn only when its flag equals exactly 1, so any other number
                    // hides it. Text starts at the field's x and y and wraps within a box the size
                    // of the printable area.
                    if (store_name_enabled == 1)
                        e1.Graphics.DrawString(store_name, drawFont, new SolidBrush(Color.Black), new RectangleF(store_name_x, store_name_y, p.DefaultPageSettings.PrintableArea.Width, p.DefaultPageSettings.PrintableArea.Height));
                    if (description_enabled == 1)
                        e1.Graphics.DrawString(item_description, itemFont, new SolidBrush(Color.Black), new RectangleF(item_description_x, item_description_y, p.DefaultPageSettings.PrintableArea.Width, p.DefaultPageSettings.PrintableArea.Height));
                    if (price_enabled == 1)
                         e1.Graphics.DrawString(item_price, priceFont, new SolidBrush(Color.Black), new RectangleF(item_price_x, item_price_y, p.DefaultPageSettings.PrintableArea.Width, p.DefaultPageSettings.PrintableArea.Height));
                    // Discount and new price also need the price to be shown; with price disabled,
                    // neither is drawn even when the discount is on.
                    if (discount_enabled == 1 && item_discount_value > 0 && price_enabled == 1)
                    {
                        e1.Graphics.DrawString(item_discount, discountFont, new SolidBrush(Color.Black), new RectangleF(item_discount_x, item_discount_y, p.DefaultPageSettings.PrintableArea.Width, p.DefaultPageSettings.PrintableArea.Height));
                        e1.Graphics.DrawString(item_new_price, itemNewPriceFont, new SolidBrush(Color.Black), new RectangleF(item_new_price_x, item_new_price_y, p.DefaultPageSettings.PrintableArea.Width, p.DefaultPageSettings.PrintableArea.Height));
                    }
                    if (unit_size_enabled == 1)
                    {
                        e1.Graphics.DrawString(unit_size, unitFont, new SolidBrush(Color.Black), new RectangleF(unit_size_x, unit_size_y, p.DefaultPageSettings.PrintableArea.Width, p.DefaultPageSettings.PrintableArea.Height));
                    }
                    if (unit_color_enabled == 1)
                    {
                        e1.Graphics.DrawString(unit_color, unitFont, new SolidBrush(Color.Black), new RectangleF(unit_color_x, unit_color_y, p.DefaultPageSettings.PrintableArea.Width, p.DefaultPageSettings.PrintableArea.Height));
                    }
                   
					// The path is used as given, so a relative path resolves against the working
					// directory, and the file is opened again on each page.
					Image img = Image.FromFile(barcode_path);
					img.RotateFlip(RotateFlipType.Rotate180FlipNone);
					float scale = 1;
					float margin = 0;
					float available_width = e1.PageBounds.Width - margin;
					float available_height = e1.PageBounds.Height - margin;
					if (img.Width >= img.Height)
					{
						scale = available_width / img.Width;
					}
					if (img.Width < img.Height)
					{
						scale = img.Height / available_height;
					}

					float new_width = available_width;
					float new_height = img.Height * scale;
					img.RotateFlip(RotateFlipType.Rotate180FlipNone);
					// The image is drawn at its own resolution-based size with its top-left corner
					// at the barcode position, then disposed so the file is released.
					e1.Graphics.DrawImage(img, barcode_position_x, barcode_position_y);
					img.Dispose();
				});
			// Any failure during printing, including one thrown from the PrintPage handler, is
			// rethrown wrapped, with the original kept as InnerException.
			try
			{
				p.Print();
			}
			catch (Exception ex)
			{
				throw new Exception("Exception Occured While Printing", ex);
			}
		}
        /// <summary>
        /// Appends logMessage and a newline to path + "log.txt", creating the file if it is absent;
        /// the using block closes the file after each call. Like the root folder, path needs a
        /// trailing separator.
        /// </summary>
        public static void Log(string logMessage, string path)
        {
            using (StreamWriter w = File.AppendText(path+ "log.txt")) 
            {
                w.WriteLine("{0}", logMessage);
            }
        }
    }
}
